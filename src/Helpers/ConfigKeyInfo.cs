namespace DORNEVIO.Helpers
{
    // filled by CommonLogic.getConfigValues from the rows of procedure hth_GetConfigValues, one property a key
    public class ConfigKeyInfo
    {
        /// <summary>
        /// Each MailContentFor method in AppointmentModel loads a fresh copy for every mail it
        /// builds.
        /// </summary>
        public string HOME_URL { get; set; }
    }
}
