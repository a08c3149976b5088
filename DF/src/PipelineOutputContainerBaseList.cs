using System.Collections.Generic;

namespace DF
{
    #region Utility data structures

    //===============================================================
    public class PipelineOutputContainerBaseList : List<PipelineOutputContainerBase>
    {
    }

    #endregion
}
