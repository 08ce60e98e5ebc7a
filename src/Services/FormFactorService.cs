using System;
using System.Linq;
using System.Management;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Détecte si la machine courante est un PC fixe (Desktop) ou un portable/tablette.
    /// Sert à masquer les sections spécifiques aux ordinateurs portables (autonomie batterie)
    /// pour les utilisateurs sur PC fixe — évite la confusion "pourquoi mon PC fixe parle de batterie ?".
    ///
    /// Méthodes utilisées (dans l'ordre de fiabilité) :
    /// 1. Présence d'une batterie système = signe fort de portable
    /// 2. SMBIOS Chassis Type (Win32_SystemEnclosure) — valeurs DMTF standards
    /// 3. PCSystemType (Win32_ComputerSystem) — classification simplifiée MS
    /// </summary>
    public static class FormFactorService
    {
        // SMBIOS Chassis Type codes (DSP0134 — DMTF System Management BIOS Specification)
        // Source officielle : https://www.dmtf.org/standards/smbios
        //
        // Desktop variants (gabarit traditionnel, fixe) :
        //   3 = Desktop, 4 = Low Profile Desktop, 5 = Pizza Box, 6 = Mini Tower,
        //   7 = Tower, 13 = All in One, 15 = Space-saving, 16 = Lunch Box,
        //   17 = Main Server Chassis, 23 = Rack Mount Chassis, 24 = Sealed-case PC
        private static readonly int[] DesktopChassis = { 3, 4, 5, 6, 7, 13, 15, 16, 17, 23, 24 };

        // Portable variants (autonomie batterie attendue) :
        //   8 = Portable, 9 = Laptop, 10 = Notebook, 11 = Hand Held,
        //   14 = Sub Notebook, 30 = Tablet, 31 = Convertible, 32 = Detachable
        private static readonly int[] LaptopChassis = { 8, 9, 10, 11, 14, 30, 31, 32 };

        /// <summary>
        /// Vrai si la machine est un desktop fixe (PC de bureau AIO, Tower, Mini-PC...).
        /// Faux si portable / convertible / tablette (autonomie batterie attendue).
        /// </summary>
        public static bool IsDesktop()
        {
            // Méthode 1 : la présence d'une batterie système = signe fort de portable
            // (un AIO ou un mini-PC fixe n'aura jamais de Win32_Battery)
            bool hasBattery = HasPortableBattery();

            // Méthode 2 : SMBIOS chassis type (le plus fiable quand disponible)
            int? chassisType = GetChassisType();

            // Méthode 3 : PCSystemType (Win32_ComputerSystem) — fallback
            int? pcSystemType = GetPCSystemType();

            // Décision finale : si on a une batterie, c'est un portable, peu importe le reste
            if (hasBattery) return false;

            // Only reached when no battery was found; an unknown chassis code, or a missing one,
            // counts as not-laptop here.
            bool isLaptopByChassis = chassisType.HasValue &&
                LaptopChassis.Contains(chassisType.Value);

            // PCSystemType fallback :
            // 1 = Desktop, 2 = Mobile/Laptop, 3 = Workstation, 4 = Enterprise Server, 5 = SOHO Server, 6 = Appliance
            bool isLaptopByPCType = pcSystemType.HasValue && pcSystemType.Value == 2;

            // Si l'une des méthodes dit "laptop", on respecte (sécurité vs faux négatifs desktop)
            if (isLaptopByChassis || isLaptopByPCType) return false;

            // Si tout est ambigu, on suppose desktop (pas d'autonomie batterie attendue)
            return true;
        }

        private static bool HasPortableBattery()
        {
            // Any WMI failure (missing namespace, access denied, timeout) is treated as "no
            // battery", which pushes the decision on to the chassis and PCSystemType checks.
            try
            {
                var scope = new ManagementScope("root\\WMI");
                // This queries root\WMI BatteryStatus, not Win32_Battery; a single returned
                // instance is enough to count as a battery.
                var query = new ObjectQuery("SELECT Voltage FROM BatteryStatus");
                // Caps the enumeration at 2 seconds, so a slow WMI provider cannot stall the
                // caller for long.
                var options = new EnumerationOptions { Timeout = TimeSpan.FromSeconds(2) };
                using (var searcher = new ManagementObjectSearcher(scope, query, options))
                {
                    return searcher.Get().Count > 0;
                }
            }
            catch
            {
                return false;
            }
        }

        private static int? GetChassisType()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT ChassisTypes FROM Win32_SystemEnclosure"))
                {
                    // Only the first enclosure with a non-empty ChassisTypes array is used, and
                    // within it only the first code; later codes are ignored.
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // ChassisTypes comes back from WMI as a ushort[]; the "as" cast gives null
                        // for any other shape, which skips that enclosure.
                        var arr = obj["ChassisTypes"] as ushort[];
                        if (arr != null && arr.Length > 0)
                            return arr[0];
                    }
                }
            }
            catch
            {
            }
            // Reached on error, on no enclosure, or on empty arrays; IsDesktop reads null as "no
            // chassis evidence".
            return null;
        }

        private static int? GetPCSystemType()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT PCSystemType FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var val = obj["PCSystemType"];
                        // The value is parsed through ToString() because the boxed WMI integer
                        // type may not be int; a direct (int) unbox of another type would throw.
                        if (val != null && int.TryParse(val.ToString(), out int n))
                            return n;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
