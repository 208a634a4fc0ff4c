/*
 * Clears entries from the Windows DNS resolver cache through dnsapi.dll: the whole cache, or one
 * entry for each given host name. The two-argument overload and the async method also flush each
 * host's first label, the text before its first dot, so both a full name and its short form leave
 * the cache. The async method runs this loop on a thread-pool task, ignores exceptions from each
 * flush call and writes each flushed pair through DebugUtil.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace MyShares___C_
{
    public class DnsUtils
    {

        // Flush the resolver cache
        [DllImport("dnsapi.dll", EntryPoint = "DnsFlushResolverCache")]
        static extern UInt32 DnsFlushResolverCache();

        // Eliminate a single DNS entry from the cache
        [DllImport("dnsapi.dll", EntryPoint = "DnsFlushResolverCacheEntry_A")]
        public static extern int DnsFlushResolverCacheEntry(string hostName);

        public static void FlushCache()
        {
            DnsFlushResolverCache();
        }

        public static void FlushCache(string[] hostNames)
        {
            foreach (string hostname in hostNames)
            {
                DnsFlushResolverCacheEntry(hostname);
            }
        }

        public static void FlushCache(string[] hostNames, bool StripDomain)
        {
            foreach (string hostname in hostNames)
            {

                // For "server.example.com" the lazy match stops before the first dot and yields
                // "server"; a name with no dot yields itself, so that name is flushed twice.
                string cleanHost = Regex.Match(hostname, @"(?<=^)(.*?)(?=([.]|$))", RegexOptions.IgnoreCase).Value;

                DnsFlushResolverCacheEntry(hostname);
                DnsFlushResolverCacheEntry(cleanHost);
            }
        }

        public static async Task FlushCacheAsync(String[] hostNames)
        {
            await Task.Run(() =>
            {
                foreach (string hostname in hostNames)
                {

                    string cleanHost = Regex.Match(hostname, @"(?<=^)(.*?)(?=([.]|$))", RegexOptions.IgnoreCase).Value;

                    try
                    {
                        DnsFlushResolverCacheEntry(hostname);
                    }
                    catch { }

                    try
                    {
                        DnsFlushResolverCacheEntry(cleanHost);
                    }
                    catch { }

                    DebugUtil.DebugWriter("DNS clear: " + hostname + ", " + cleanHost);

                }

            });
        }

    }
}
