using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
	// Sprites of images on the web, downloaded once through TextureCache and kept by address.
	public static class SpriteCache
	{
		static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

		// onDone gets the sprite, or null when the image cannot be downloaded. A rounded image is cut to a circle.
		public static void GetSprite(string url, Action<Sprite> onDone, bool isImageRounded = true)
		{
			var key = (isImageRounded ? "round:" : "square:") + url;
			Sprite sprite;
			if (sprites.TryGetValue(key, out sprite) && sprite)
			{
				onDone.SafeInvoke(sprite);
				return;
			}
			TextureCache.GetTexture2D(url, texture =>
			{
				if (texture == null)
				{
					onDone.SafeInvoke(null);
					return;
				}
				if (isImageRounded) texture = Round(texture);
				sprites[key] = sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				onDone.SafeInvoke(sprite);
			});
		}

		// A copy with the pixels outside the inscribed circle made transparent; the cached texture stays square.
		static Texture2D Round(Texture2D texture)
		{
			int w = texture.width, h = texture.height;
			var pixels = texture.GetPixels();
			if (w <= 0 || h <= 0 || pixels == null || pixels.Length != w * h) return texture;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					float dx = (x + 0.5f) / w * 2 - 1, dy = (y + 0.5f) / h * 2 - 1;
					if (dx * dx + dy * dy > 1) pixels[y * w + x].a = 0;
				}
			var round = new Texture2D(w, h);
			round.SetPixels(pixels);
			round.Apply();
			return round;
		}
	}
}
