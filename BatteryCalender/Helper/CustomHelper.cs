using Canlender;
using Evritra.VantageService.Utilities.RegistryUtil;
using System.Net.NetworkInformation;

namespace BatteryCalender.Helper
{
    public class GoogleInfo
    {
        public string clientId;
        public string clientSecret;
    }

    public class OutlookInfo
    {
        public string clientId;
    }

    public class CustomHelper
    {
        private static RegistryHelper registryHelper = new RegistryHelper();

        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// A "Consumer" machine uses the LES ids, any other machine, or a missing value, the PST ids.
        /// </summary>
        private static bool IsConsumer()
        {
            return registryHelper.QueryValue(Constant.NEC_MACHINE_PATH, Constant.NEC_MACHINE_NAME, true) == "Consumer";
        }

        public static GoogleInfo GetGoogleInfo()
        {
            return IsConsumer()
                ? new GoogleInfo { clientId = Constant.G_CLIENTID_LES, clientSecret = Constant.G_CLIENTS_SECRECT_LES }
                : new GoogleInfo { clientId = Constant.G_CLIENTID_PST, clientSecret = Constant.G_CLIENTS_SECRECT_PST };
        }

        public static OutlookInfo GetOutlookInfo()
        {
            return new OutlookInfo { clientId = IsConsumer() ? Constant.CLIENTID_LES : Constant.CLIENTID_PST };
        }
    }
}
