using System;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>A machine unique ID, as held by a Credential.</summary>
    [Serializable]
    public class MuiID
    {
    }
}
