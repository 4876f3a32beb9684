using UnityEngine;
using System.IO;

namespace launchpadunity.utils {
    public class IMG2Sprite
    {
        /// <summary>
        /// The pivot is bottom-left. A missing or unreadable file gives no sprite (null).
        /// </summary>
        public static Sprite LoadNewSprite(string FilePath, float PixelsPerUnit = 100.0f) {

            // Load a PNG or JPG image from disk to a Texture2D, assign this texture to a new sprite and return its reference

            Sprite NewSprite;
            Texture2D SpriteTexture = LoadTexture(FilePath);
            if (SpriteTexture == null)
                return null;
            NewSprite = Sprite.Create(SpriteTexture, new Rect(0, 0, SpriteTexture.width, SpriteTexture.height), new Vector2(0, 0), PixelsPerUnit);

            return NewSprite;
        }

        public static Texture2D LoadTexture(string FilePath) {
            if (File.Exists(FilePath))
            {
                Texture2D Tex2D;
                byte[] FileData = File.ReadAllBytes(FilePath);
                // The 2x2 size is a placeholder; LoadImage resizes the texture to the image's
                // dimensions.
                Tex2D = new Texture2D(2, 2);           // Create new "empty" texture
                if (Tex2D.LoadImage(FileData))           // Load the imagedata into the texture (size is set automatically)
                    return Tex2D;                 // If data = readable -> return texture
            }
            return null;                     // Return null if load failed
        }
    }
}
