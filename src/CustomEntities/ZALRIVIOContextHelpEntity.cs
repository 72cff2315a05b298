using System.ComponentModel;

namespace ZALRIVIO.CustomEntities
{
    /// <summary>
    /// Help entity class with ContextHelpId and Caption.
    /// </summary>
    public class ZALRIVIOContextHelpEntity
    {
        /// <summary>
        /// Gets the ContextHelpID.
        /// </summary>
        [DefaultValue(ContextHelpId.ZALRIVIODefaultHelp)]
        public ContextHelpId HelpId { get; protected set; }

        /// <summary>
        /// Gets the Caption.
        /// </summary>
        public string Caption { get; protected set; }
        
        /// <summary>
        /// Gets the Help text.
        /// </summary>
        public string HelpText { get; protected set; }

        /// <summary>
        /// Constructor initializes the properties with given helpid, caption and help text.
        /// </summary>
        public ZALRIVIOContextHelpEntity(ContextHelpId helpId, string caption, string helpText)
        {
            // DefaultValue does not set HelpId, so this constructor is the only source of values.
            // Protected setters leave later changes to derived classes.
            HelpId = helpId;
            Caption = caption;
            HelpText = helpText;
        }
    }
}
