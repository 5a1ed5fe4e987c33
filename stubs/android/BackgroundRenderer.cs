// Stand-in for the camera background renderer that ARHostActivity draws each frame with: a
// renderer, so it only hands out a texture id and draws nothing.
using Google.AR.Core;

namespace red.teltavex.ar.Droid
{
    public class BackgroundRenderer
    {
        private int textureId = -1;
        public void createOnGlThread(Android.Content.Context context) => textureId = 1;

        public int getTextureId() => textureId;

        public void draw(Frame frame) { }
    }
}
