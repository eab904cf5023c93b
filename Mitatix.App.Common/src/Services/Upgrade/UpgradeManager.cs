/*
 * Holds registered upgrades, keyed by source version, and runs them as a chain against the version
 * stored under AppVersion. Each step reads the stored version, runs the upgrade starting there,
 * then saves its target so the next lookup finds the following step. Example: with null→1 and 1→2
 * registered and no stored version, both run and the store ends at 2.
 */
using IXTADOR.Shared.Services.General.PlatformSpecific;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Services.Upgrade
{
    public class UpgradeManager
    {
        private const string VersionKey = "AppVersion";
        private readonly List<IUpgrade> _upgrades = new List<IUpgrade>();
        private readonly IDataStore _dataStore;

        public string CurrentDataVersion => _dataStore.Get(VersionKey);

        public UpgradeManager(IDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public bool RequiresUpgrade()
        {
            return _upgrades.Any(x => x.FromVersion == CurrentDataVersion);
        }

        public async Task PerformUpgrade()
        {
            try
            {
                var nextUpgrade = _upgrades.FirstOrDefault(x => x.FromVersion == CurrentDataVersion);

                while (nextUpgrade != null)
                {
                    if (!await nextUpgrade.Upgrade())
                        throw new UpgradeException(nextUpgrade.FromVersion, nextUpgrade.ToVersion);

                    _dataStore.Save(VersionKey, nextUpgrade.ToVersion);

                    nextUpgrade = _upgrades.FirstOrDefault(x => x.FromVersion == CurrentDataVersion);
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown wrapped in UpgradeException(e), including the
                // UpgradeException thrown above for a false result.
                throw new UpgradeException(e);
            }
        }

        public void RegisterUpgrade(IUpgrade upgrade)
        {
            if (_upgrades.Any(x => x.FromVersion == upgrade.FromVersion))
                throw new ArgumentException("Cannot have two upgrades registered for the same version.");

            _upgrades.Add(upgrade);
        }
    }
}
