// EzySlice's texture region: the part of the texture (0 to 1) that a cut face's UVs are mapped into.
using UnityEngine;

namespace EzySlice
{
    public struct TextureRegion
    {
        public float startX, startY, endX, endY;

        public TextureRegion(float startX, float startY, float endX, float endY)
        {
            this.startX = startX;
            this.startY = startY;
            this.endX = endX;
            this.endY = endY;
        }

        public Vector2 Map(float u, float v)
        {
            return new Vector2(startX + (endX - startX) * u, startY + (endY - startY) * v);
        }
    }
}
