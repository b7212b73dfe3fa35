namespace Zaldaren.Storyline;

internal static class Environment
{
    /// <summary>
    /// Only the exact value "1" turns integration-test mode on.
    /// </summary>
    public static bool IsIntegrationTestRun => System.Environment.GetEnvironmentVariable("STORYLINE_INTEGRATION_TEST") == "1";
}
