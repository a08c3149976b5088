/*
 * Start trigger source: tests whether it can trigger a subsystem, sets that up, reports its name.
 */
namespace DF
{
	public interface IStartTriggerProvider
	{
		bool CanProvideStartTriggerFor(InputSubsystemBase ss);

		bool SetupStartTrigger(InputSubsystemBase ssToTrigger);

		string StartTriggerProviderName();
	}
}
