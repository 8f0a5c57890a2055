/*
 * Extracts the RSA modulus and exponent from a Base64 DER public key by parsing it twice with
 * Mono's ASN1 class, reached through reflection, and returns both through the ref parameters.
 */
using System;
using System.Reflection;

internal class RSA {
	public static void SimpleParseASN1 (string publicKey, ref byte[] modulus, ref byte[] exponent) {
		Byte[] key = Convert.FromBase64String (publicKey);
		Type asn1Type = Type.GetType ("Mono.Security.ASN1");
		ConstructorInfo asn1Ctor = asn1Type.GetConstructor (new Type[] {typeof (byte[])});
		PropertyInfo valueProperty = asn1Type.GetProperty ("Value");
		PropertyInfo itemProperty = asn1Type.GetProperty ("Item");

		object asn1 = asn1Ctor.Invoke (new object[] {key});
		// Element 1 of the outer sequence is the bit string that holds the inner key sequence.
		object keyItem = itemProperty.GetValue (asn1, new object[] {1});
		Byte[] keyBits = (Byte[]) valueProperty.GetValue (keyItem, null);

		// The bit string's first byte is its unused-bits count, so it is dropped before the rest
		// is parsed again.
		Byte[] key1 = new Byte[keyBits.Length - 1];
		Array.Copy(keyBits, 1, key1, 0, keyBits.Length - 1);

		asn1 = asn1Ctor.Invoke (new object[] {key1});
		object modulusItem = itemProperty.GetValue (asn1, new object[] {0});
		object exponentItem = itemProperty.GetValue (asn1, new object[] {1});

		modulus = (Byte[]) valueProperty.GetValue (modulusItem, null);
		exponent = (Byte[]) valueProperty.GetValue (exponentItem, null);
	}
}
