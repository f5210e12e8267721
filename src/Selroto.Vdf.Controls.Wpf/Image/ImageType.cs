namespace Selroto.Vdf.Controls.Wpf.Image
{
    public enum ImageType
    {
        /// <summary>
        /// The first member, so it is the default value of an unset field.
        /// </summary>
        Unknown,
        ControlImage,   // Payload and model are bundled with the controller.
        Uri,            // Got an uri to a vdf controller belonging to the same image.
        AssetXmlImage,  // Got an uri to a predefined XML file with asset info.
    }
}
