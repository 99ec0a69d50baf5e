/*
 * Defines named integer constants for information kinds, with Chat equal to zero.
 */
using System;

namespace Core
{
    public class InformationType
    {
        #region InformationType_Chat

        public const Int32 Chat = 0;

        #endregion
    }
}
