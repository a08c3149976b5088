/*
 * Time provider contract with one parameterless, void TimeProviderName method.
 */
namespace DF
{
	public interface ITimeProvider
	{
		void TimeProviderName();
	}
}
