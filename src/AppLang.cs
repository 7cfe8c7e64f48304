/*
 * An enum of the two language values the application can be set to.
 */
namespace PelneVel;

public enum AppLang
{
    Tr,
    En,
}
