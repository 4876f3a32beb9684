/*
 * Abstract, serializable base of the pad types; it holds the label text and color settings as
 * strings and has only a protected parameterless constructor.
 */
namespace launchpadunity.Assets.Scripts.Model.Pad {
    [System.Serializable]
    public abstract class BasePad
    {
        protected BasePad()
        { }

        /// <summary>
        /// The title that appears in the pad
        /// </summary>
        public string Text { get; set; }
        public string Color { get; set; }
        public string InactiveColor { get; set; }
        public string ActiveColor { get; set; }
        public string SliderFillColor { get; set; }
        public string SliderBackColor { get; set; }
        public string TextActiveColor { get; set; }
        public string TextInactiveColor { get; set; }
     
    }
}
