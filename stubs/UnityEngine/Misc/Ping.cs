// Stand-in for Unity's Ping: pings the address of the setting STUB_PING_ADDRESS (default 127.0.0.1), never the address the code names, on a background thread.
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        const int TimeoutMilliseconds = 1000;
        volatile bool done;

        public Ping(string address)
        {
            string target = Environment.GetEnvironmentVariable("STUB_PING_ADDRESS");
            if (string.IsNullOrEmpty(target)) target = "127.0.0.1";
            Task.Run(() =>
            {
                try
                {
                    using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
                    {
                        PingReply reply = ping.Send(target, TimeoutMilliseconds);
                        if (reply.Status != IPStatus.Success) return;
                        done = true;
                    }
                }
                catch (Exception)
                {
                    // No answer: the ping never completes, as in Unity.
                }
            });
        }

        // True once an answer came; a ping without answer stays not done.
        public bool isDone { get { return done; } }

        // The background ping ends by itself within its timeout; nothing else is held.
        public void DestroyPing() { }
    }
}
