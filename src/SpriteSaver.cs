/*
 * Copies each sprite's rect out of the first sprite's texture and packs the copies into a 2048x512
 * transparent atlas. They are placed left to right from the top with 6 pixels of padding, wrapping
 * to a new row when one won't fit. The atlas is written as a PNG to the application root.
 */
using UnityEngine;
using System.IO;

public class SpriteSaver : MonoBehaviour
{
    public Sprite[] sprites;

    public void SaveAtlas()
    {
        Texture2D sheet = sprites[0].texture;
        Texture2D atlas = new Texture2D(2048, 512, TextureFormat.ARGB32, false);
        // A fresh array is all-zero Color32, so this clears the atlas to transparent black.
        Color32[] blackClear = new Color32[atlas.width * atlas.height];
        atlas.SetPixels32(blackClear);

        Texture2D[] all = new Texture2D[sprites.Length];
        for (int i = 0; i < sprites.Length; i++)
        {
            Sprite sprite = sprites[i];
            int x = (int)sprite.rect.x;
            int y = (int)sprite.rect.y;
            int w = (int)sprite.rect.width;
            int h = (int)sprite.rect.height;
            Texture2D current = new Texture2D(w, h, TextureFormat.ARGB32, false);
            // GetPixels needs the source texture to be readable. Every rect is read from the first
            // sprite's sheet.
            current.SetPixels(0, 0, w, h, sheet.GetPixels(x, y, w, h));
            current.Apply();
            all[i] = current;
        }

        int ax = 0;
        // SetPixels counts from the bottom-left, so ay starts at the top edge and rows are drawn
        // downward from there.
        int ay = atlas.height;
        int maxY = 0;
        int whole = atlas.width;
        int padding = 6;
        for (int i = 0; i < all.Length; i++)
        {
            int sx = all[i].width;
            int sy = all[i].height;

            // A sprite wraps when it would pass the right edge. With ax at 2000 and a width of 60,
            // 2000 > 1988 starts a new row.
            if (ax > whole - sx)
            {
                ax = 0;
                // Each row drops by the previous row's tallest sprite plus 6 pixels of padding.
                // Nothing checks height, so rows past the bottom make ay - sy negative.
                ay -= maxY + padding;
                maxY = 0;
            }

            atlas.SetPixels(ax, ay - sy, sx, sy, all[i].GetPixels());
            ax += sx + padding;

            if (sy > maxY)
                maxY = sy;   
        }

        byte[] bytes = atlas.EncodeToPNG();
        // The temporary textures are destroyed only after the PNG bytes are encoded.
        foreach (Texture2D t in all)
            Destroy(t);
        Destroy(atlas);
        // The file name is the first sprite's name up to its first underscore, so "hero_0" gives
        // "heroAtlas.png". A name with no underscore makes IndexOf return -1, and Substring then
        // throws.
        File.WriteAllBytes(SystemManager.GetApplicationRootPath() + "/" + sprites[0].name.Substring(0, sprites[0].name.IndexOf("_")) + "Atlas.png", bytes);
    }
}
