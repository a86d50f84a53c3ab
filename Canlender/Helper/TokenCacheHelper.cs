/*
 * Persists the MSAL user token cache to a file encrypted with DPAPI for the current Windows user.
 * EnableSerialization hooks both callbacks: before each cache access the file is decrypted and
 * merged into memory, and after an access that changed the cache the whole cache is encrypted and
 * rewritten. One lock keeps file reads and writes from overlapping.
 */
using Microsoft.Identity.Client;
using System;
using System.IO;
using System.Security.Cryptography;
using BatteryCalender.Helper;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;

namespace Canlender.Helper
{
    public static class TokenCacheHelper
    {
        static readonly object CacheFileLock = new object();

        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {

            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {

                lock (CacheFileLock)
                {
                    try
                    {
                        if (!System.IO.Directory.Exists(Constant.MEETING_TOKEN_FOLDER))
                        {
                            System.IO.Directory.CreateDirectory(Constant.MEETING_TOKEN_FOLDER);
                        }
                        // The folder is created on demand; a write failure is only logged, so the
                        // change lives in memory until the next successful write.
                        File.WriteAllBytes(Constant.MEETING_TOKEN_FILE, ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
                    } catch (Exception e) { LogUtil.Logger.Info(e.Message ?? ""); }
                    
                }
            }
        }

        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (CacheFileLock)
            {
                // Without a file, null is passed and nothing is loaded; a file that cannot be
                // decrypted for this user throws out of the callback.
                args.TokenCache.DeserializeMsalV3(File.Exists(Constant.MEETING_TOKEN_FILE)
                        ? ProtectedData.Unprotect(File.ReadAllBytes(Constant.MEETING_TOKEN_FILE),
                                                                 null,
                                                                 DataProtectionScope.CurrentUser)
                        : null, shouldClearExistingCache:false);
            }
        }

        internal static void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
    }
}
