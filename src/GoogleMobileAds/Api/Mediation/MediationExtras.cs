using System.Collections.Generic;

namespace GoogleMobileAds.Api.Mediation
{
    /// <summary>
    /// MediationExtras specifies the additional parameters that should be passed to an individual
    /// mediation ad network.
    /// </summary>
    public abstract class MediationExtras
    {
        /// <summary>
        /// Extras starts empty, so subclasses can add entries without a null check. The protected
        /// setter lets a subclass replace the whole dictionary.
        /// </summary>
        public MediationExtras()
        {
            this.Extras = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the Android mediation extra builder class name.
        /// </summary>
        public abstract string AndroidMediationExtraBuilderClassName { get; }

        /// <summary>
        /// Gets the iOS mediation extra builder class name.
        /// </summary>
        public abstract string IOSMediationExtraBuilderClassName { get; }

        /// <summary>
        /// Gets the generic extra parameters to pass to the ad network.
        /// </summary>
        public Dictionary<string, string> Extras { get; protected set; }
    }
}
