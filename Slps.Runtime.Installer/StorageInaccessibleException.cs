using System;

namespace Microsoft.Licensing
{
    /// <summary>
    /// The licence storage could not be reached, most often for want of administrative rights; the
    /// registry's own exception is kept as the inner exception.
    /// </summary>
    public class StorageInaccessibleException : Exception
    {
        public StorageInaccessibleException(Exception innerException)
            : base("The license storage cannot be accessed.", innerException)
        {
        }
    }
}
