/*
 * Sends one HTTP request through Unity's WWW as a coroutine that the caller must run. The
 * overloads chain from a string with default headers, to UTF-8 bytes plus Content-Length, to the
 * request itself. The complete delegate gets Sended first, then either Received followed by parse
 * with the body text, or Failed with an error dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Evrerel.Network {

    public class BaseConnectionPool {

        public delegate void CompleteDelegate(RequestStatus status, IDictionary dictionary);
        public delegate void ParseDelegate(string message, CompleteDelegate complete);

        public enum RequestStatus {
            Sended = 0,
            Failed = 1,
            Received = 2,
        }

        public static IEnumerator SendRequest(string serverURL, string message, CompleteDelegate complete, ParseDelegate parse) {
            var headers = new Dictionary<string, string>();
            headers.Add("Accept", "*/*");
            headers.Add("Content-Type", "application/octet-stream");
            headers.Add("Pragma", "no-cache");
            return SendRequest(serverURL, headers, message, complete, parse);
        }

        public static IEnumerator SendRequest(string serverURL, Dictionary<string, string> headers, string message, CompleteDelegate complete, ParseDelegate parse) {
            byte[] data = !string.IsNullOrEmpty(message) ? new UTF8Encoding().GetBytes(message) : null;
            if (data != null) {
                // This modifies the caller's dictionary in place, and Add throws if it already
                // holds Content-Length.
                headers.Add("Content-Length", data.Length.ToString());
            }
            return SendRequest(serverURL, headers, data, complete, parse);
        }

        public static IEnumerator SendRequest(string serverURL, Dictionary<string, string> headers, byte[] data, CompleteDelegate complete, ParseDelegate parse) {
            complete(RequestStatus.Sended, null);
            // AbsoluteUri normalises and escapes the URL; a malformed URL throws here, after
            // Sended has already been reported.
            WWW www = new WWW(new Uri(serverURL).AbsoluteUri, data, headers);
            yield return www;
            if (string.IsNullOrEmpty(www.error)) {
                complete(RequestStatus.Received, null);
                // parse receives complete so that it can report the parsed dictionary itself.
                parse(www.text, complete);
            } else {
                Debug.Log("SendRequest error: " + www.error);
                var error = new Dictionary<string, string>();
                error.Add("error", www.error);
                complete(RequestStatus.Failed, error);
            }
        }
    }
}
