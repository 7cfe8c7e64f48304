using System.IO;
using System.Text;
using System.Text.Json;
using Microsoft.Identity.Client;

namespace PelneVel.Services;

/// <summary>
/// Interactive Microsoft sign-in via MSAL with a loopback redirect.
/// One public client app is shared by all Microsoft accounts in the app - each account
/// authenticates separately and keeps its own token/refresh-token inside the msal cache,
/// keyed by its HomeAccountId (<see cref="SignInAsync"/> returns this to the caller).
///
/// Redirect URI note: it's registered as http://localhost (bare) without a port.</summary>
public static class MicrosoftOAuthService
{
    /// <summary>
    /// Public client id of the bundled app registration, which must include the
    /// IMAP/SMTP delegated scopes.</summary>
    public const string DefaultClientId = "YOUR_MICROSOFT_CLIENT_ID";

    private const string Authority = "https://login.microsoftonline.com/common";

    /// <summary>
    /// IMAP and SMTP use different scopes - ask for both upfront so the user only signs in
    /// once; the refresh token then covers any access token requested later.
    /// </summary>
    public static readonly string[] ImapScopes = { "https://outlook.office.com/IMAP.AccessAsUser.All" };
    public static readonly string[] SmtpScopes = { "https://outlook.office.com/SMTP.Send" };
    private static readonly string[] AllScopes = { ImapScopes[0], SmtpScopes[0] };

    // User-bound DPAPI entropy for the MSAL token cache file - low effort obfuscation against someone just
    // copying the file off disk.
    private static readonly byte[] CacheEntropy = Encoding.UTF8.GetBytes("PelneVel.msal.v1");

    private static readonly object AppLock = new();
    private static IPublicClientApplication? _app;
    private static string _appClientId = "";

    /// <summary>Bundled default Microsoft app registration, unless a user override (OAuthConfigStore)
    /// holds a non-blank client id.</summary>
    public static string ResolveClientId() =>
        OAuthConfigStore.Load().MicrosoftClientId is { } custom && !string.IsNullOrWhiteSpace(custom)
            ? custom.Trim()
            : DefaultClientId;

    private static string CachePath
    {
        get
        {
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "PelneVel");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "msal_cache.bin");
        }
    }

    /// <summary>
    /// One shared client app is kept; asking for a different client id rebuilds it and reattaches
    /// the disk cache, so tokens stored under the old id are not found.
    /// </summary>
    private static IPublicClientApplication GetApp(string clientId)
    {
        // Changing the client id means every token / cached account is no longer valid.
        if (string.IsNullOrWhiteSpace(clientId))
            throw new InvalidOperationException("Microsoft Client ID ayarlanmamış.");

        lock (AppLock)
        {
            // Rebuilds only when the id changes, so repeated calls with the same id reuse a single
            // app and its in-memory cache.
            if (_app is null || _appClientId != clientId)
            {
                _app = PublicClientApplicationBuilder.Create(clientId)
                    .WithAuthority(Authority, true)
                    .WithRedirectUri("http://localhost")
                    .Build();
                _appClientId = clientId;
                RegisterCache(_app.UserTokenCache);
            }
            return _app;
        }
    }
    /// <summary>
    /// Interactive first-time sign-in; returns the email address + MSAL account id the caller should
    /// store on the <see cref="EmailAccount"/>.
    /// </summary>
    public static async Task<(string Email, string UserId)> SignInAsync(string clientId, CancellationToken ct = default)
    {
        // All IMAP and SMTP scopes are requested at once so later silent calls for either scope
        // can succeed without another prompt.
        var result = await GetApp(clientId).AcquireTokenInteractive(AllScopes)
            .WithPrompt(Prompt.SelectAccount)
            .ExecuteAsync(ct);
        var email = result.Account?.Username ?? "";
        var userId = result.Account?.HomeAccountId?.Identifier ?? "";
        return (email, userId);
    }

    /// <summary>Silent token refresh for a specific, already-signed-in account for IMAP or SMTP.</summary>
    public static async Task<string> GetAccessTokenAsync(
        string clientId,
        string userId,
        string[] scopes,
        CancellationToken ct = default)
    {
        var app = GetApp(clientId);
        var account = await app.GetAccountAsync(userId);
        if (account is null)
            throw new InvalidOperationException("Microsoft oturumu bulunamadı. Hesabı kaldırıp yeniden ekleyin.");
        try
        {
            var result = await app.AcquireTokenSilent(scopes, account).ExecuteAsync(ct);
            return result.AccessToken;
        }
        catch (MsalUiRequiredException)
        {
            try
            {
                var interactive = await app.AcquireTokenInteractive(scopes)
                    .WithAccount(account)
                    .ExecuteAsync(ct);
                return interactive.AccessToken;
            }
            catch (Exception)
            {
                // Any failure of the interactive retry, cancellation included, surfaces as this
                // single message.
                throw new InvalidOperationException(
                    "Microsoft oturumunun süresi doldu veya izin geri alındı. Hesabı kaldırıp yeniden ekleyin.");
            }
        }
    }
    /// <summary>Clears a signed-in account from the cache (sign-out / account removal).</summary>
    public static async Task ForgetAsync(string clientId, string userId)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(userId))
                return;

            var app = GetApp(clientId);
            var account = await app.GetAccountAsync(userId);
            if (account is not null)
                await app.RemoveAsync(account);
        }
        catch { }
    }

    /// <summary>
    /// Every MSAL cache read reloads the whole file and every changed write replaces it, encrypted
    /// with DPAPI for the current Windows user, so other users cannot decrypt it.
    /// </summary>
    private static void RegisterCache(ITokenCache cache)
    {
        cache.SetBeforeAccess(args =>
        {
            // The same lock as GetApp guards the cache file, so loads and saves never overlap.
            lock (AppLock)
            {
                if (!File.Exists(CachePath)) return;
                try
                {
                    var protectedBytes = File.ReadAllBytes(CachePath);
                    var clear = System.Security.Cryptography.ProtectedData.Unprotect(
                        protectedBytes, CacheEntropy,
                        System.Security.Cryptography.DataProtectionScope.CurrentUser);
                    args.TokenCache.DeserializeMsalV3(clear);
                }
                catch { }
            }
        });
        cache.SetAfterAccess(args =>
        {
            // Writes only when MSAL reports a change, so plain token reads do not touch the disk.
            if (!args.HasStateChanged) return;
            lock (AppLock)
            {
                try
                {
                    var bytes = args.TokenCache.SerializeMsalV3();
                    var protectedBytes = System.Security.Cryptography.ProtectedData.Protect(
                        bytes, CacheEntropy,
                        System.Security.Cryptography.DataProtectionScope.CurrentUser);
                    File.WriteAllBytes(CachePath, protectedBytes);
                }
                catch { }
            }
        });
    }

}
