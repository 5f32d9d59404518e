/*
 * Lets a view model close its window through an assigned delegate.
 */
using System;

namespace MD_CD_PST_Rename.Interfaces
{
    public interface ICloseable
    {
        Action Close { get; set; }
    }
}
