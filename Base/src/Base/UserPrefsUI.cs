namespace Base
{
    /// <summary>
    /// Preferences a test keeps for itself (TestDefinitionBase.TestSpecificPrefs); a test that has
    /// some derives its own class from this one.
    /// </summary>
    public class UserPrefsUI
    {
    }
}
