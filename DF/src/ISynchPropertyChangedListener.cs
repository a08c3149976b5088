/*
 * Callback that receives the new syncher, the changed SynchManager property and event arguments.
 */
using System;

namespace DF
{
	public interface ISynchPropertyChangedListener
	{
		void SynchPropertyChangedCB(ISynchPropertyChangedListener inNewSyncher, SynchManager.ESynchProperty inSynchProperty, EventArgs inArgs);
	}
}
