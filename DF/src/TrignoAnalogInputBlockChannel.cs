/*
 * Stores line noise rejection and motion artifact suppression settings directly, or passes them to
 * the base setter.
 */
using Base;

namespace DF
{
	public class TrignoAnalogInputBlockChannel : AnalogInputBlockChannel
	{
		public TrignoAnalogInputBlockChannel(AnalogInputSubsystemBase inOwnerSubsystem)
			:
			base(inOwnerSubsystem)
		{
			
		}

		public override bool LineNoiseReject
		{
			get
			{
				return base.LineNoiseReject;
			}
			set
			{
				// Disabling, or a hardware channel where channel % 4 == 1 (e.g. 1, 5, 9), skips
				// the base setter; channel 2 with true uses it.
				if ((HardwareChannel % 4) == 1 || value == false)
				{
					mLineNoiseReject = value;
				}
				else
				{
					base.LineNoiseReject = value;
				}
			}
		}

		public override bool MotionArtifactSupress
		{
			get
			{
				return base.MotionArtifactSupress;
			}
			set
			{
				if ((HardwareChannel % 4) == 1 || value == false)
				{
					mMotionArtifactSupress = value;
				}
				else
				{
					base.MotionArtifactSupress = value;
				}
			}
		}
	}
}
