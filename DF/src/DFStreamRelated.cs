/*
 * A DFStream links an input block to an output block. DFStorageManager reads upstream channels
 * from its stream's InputBlock and storage channels from its OutputBlock. DFStreamList is a plain
 * list of streams.
 */
using System.Collections.Generic;

namespace DF
{
    public class DFStreamList : List<DFStream>
    {
        public DFStreamList()
            : base()
        {
        }
    }
    public class DFStream
    {
        #region fields...
        private DFBlockBase mInputBlock;
        private DFBlockBase mOutputBlock;
        #endregion fields...

        #region properties...
        public DFBlockBase InputBlock
        {
            get
            {
                return mInputBlock;
            }
            set
            {
                mInputBlock = value;
            }
        }
        public DFBlockBase OutputBlock
        {
            get
            {
                return mOutputBlock;
            }
            set
            {
                mOutputBlock = value;
            }
        }
        #endregion properties...

        #region methods...
        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        public virtual void ConfigAndPropagateDownstream()
        {
        }
        #endregion methods...
    }
}
