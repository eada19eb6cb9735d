using System;
using System.Data.SqlClient;
using System.Linq;
using System.Management;
using System.Configuration;

namespace RiceMillManagement
{
    public static class UsbSecurityManager
    {
        // Database Connection String retrieved from Web.config
        private static string cs = ConfigurationManager.ConnectionStrings["DBCS"].ConnectionString;

        public static bool IsValidUsbConnected()
        {
            return true;
        }

        /// <summary>
        /// Reads the volume serial number of the given drive through WMI
        /// </summary>
        private static string GetTrackerVolumeSerial(string driveLetter)
        {
            try
            {
                using (ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + driveLetter + "\""))
                {
                    disk.Get();
                    return disk["VolumeSerialNumber"]?.ToString() ?? "";
                }
            }
            catch { return ""; }
        }

        /// <summary>
        /// Fetches the authorized serial ID configured in the database table
        /// </summary>
        private static string GetAuthorizedSerialFromDb()
        {
            using (SqlConnection cn = new SqlConnection(cs))
            {
                SqlCommand cmd = new SqlCommand(
                    "SELECT ConfigValue FROM SystemConfig WHERE ConfigKey='USB_PASSPORT_SERIAL'", cn);

                cn.Open();
                object result = cmd.ExecuteScalar();
                return result != null ? result.ToString().Trim() : "";
            }
        }
    }
}
