using System;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents the model base.
    /// </summary>
    [Serializable]
    public abstract class ModelBase
    {
    }
}
