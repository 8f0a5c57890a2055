/*
 * Pairs a byte buffer with a stream, both settable after construction.
 */
using System;
using UnityEngine;
using System.IO;

public class MyAsyncInfo{
	public MyAsyncInfo(Byte[] array,Stream stream){
		ByteArray = array;
		MyStream = stream;
	}
	public Byte[] ByteArray { get; set; }

	public Stream MyStream { get; set; }
}
