/*
 * Supplies the shared sentinel date-time that marks an unset batch time.
 */
using System;

namespace PIAF.Base
{
    sealed internal class Constants
    {
        /// <summary>
        /// Zero ticks in UTC, used by BatchInfo for a missing end-time.
        /// </summary>
        public static readonly DateTime EmptyDateTime = new DateTime(0, DateTimeKind.Utc);
    }
}
