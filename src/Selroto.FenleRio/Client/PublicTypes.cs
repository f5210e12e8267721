namespace Selroto.FenleRio.Client
{
    /// <summary>
    /// Possible states a VizEngine client can be in after performing a LicenseLookup followed by LicenseCheck.
    /// </summary>
    public enum VizLicenseState
    {
        /// <summary>
        /// The license is unknown, may not be in use (LicenseLookup/LicenseCheck pair not called at least once).
        /// </summary>
        Unknown,

        /// <summary>
        /// A permanent license was found and limitations based on it have been activated.
        /// </summary>
        Permanent,

        /// <summary>
        /// An expired license found and limitations based on it have been activated.
        /// </summary>
        Expired,

        /// <summary>
        /// The client has not connect to a vizDb service this session since last license check.
        /// </summary>
        Invalid,

        /// <summary>
        /// A valid license found and limitations based on it have been activated.
        /// <note>
        /// Only valid for 3.7.2 and higher.
        /// </note>
        /// </summary>
        Valid
    }

    /// <summary>
    /// The video scan ordering
    /// </summary>
    public enum VideoOrder
    {
        /// <summary>
        /// Interlaced video
        /// </summary>
        Interlaced,
        /// <summary>
        /// Progressive video
        /// </summary>
        Progressive
    }
}
