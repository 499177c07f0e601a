/*
 * Contract for turning an input string into an MD5 hash string.
 */
namespace DgnValidatorAgent.Helpers
{
    public interface iMD5Hash
    {
        string CalculateMD5Hash(string input);
    }
}
