/*
 * Holds the Microsoft client id that OAuthConfigStore saves and loads.
 */
namespace PelneVel.Models;

public class OAuthConfig
{
    public string? MicrosoftClientId { get; set; }
}
