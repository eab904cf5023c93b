using Mitatix.App.Common.UserControls.Interfaces.Dependencies;
using System;

namespace Mitatix.App.Common.UserControls.Interfaces.Dependencies
{
    public static class NewerDependencyNotifierExtensions
    {
        /// <summary>
        /// True only when the nearest base in the dependency chain that has capture dates holds a
        /// later latest date than the notifier's own.
        /// </summary>
        public static bool IsBaseNewer<TBase>(this INewerDependencyNotifier<TBase> notifier)
            where TBase : INewerBaseDependency
        {
            var bDate = notifier.CaptureDates?.Latest;
            IBaseDependency b = notifier.BaseDependency;

            DateTimeOffset? valueCapture = null;

            // Walks down the chain until a base with capture dates is found; the walk ends with
            // null at a base that is not an IDependent.
            while (b != null)
            {
                var newBase = b as INewerBaseDependency;
                if (newBase?.CaptureDates != null)
                {
                    valueCapture = newBase.CaptureDates.Latest;
                    break;
                }

                var type = b as IDependent;
                b = type?.BaseDependency;
            }

            // Missing dates on either side count as not newer.
            if (!valueCapture.HasValue || !bDate.HasValue)
            {
                return false;
            }

            return valueCapture.Value > bDate.Value;
        }
    }
}
