/*
 * Offers three empty virtual init phases for derived sequencers to override; the base does
 * nothing.
 */
namespace Base
{
    public class SequencerBase
    {
        public SequencerBase()
        {
        }

        public virtual void InitPhase1()
        {
        }

        public virtual void InitPhase2()
        {
        }

        public virtual void InitPhase3()
        {
        }
    }
}
