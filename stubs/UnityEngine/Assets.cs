// Stand-in for the Unity engine: the application, saved preferences, assets and resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
	public enum SystemLanguage { English, French, Dutch }

	public static class Application
	{
		public static string persistentDataPath { get; set; } = "";

		public static SystemLanguage systemLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
		{
			"fr" => SystemLanguage.French,
			"nl" => SystemLanguage.Dutch,
			_ => SystemLanguage.English
		};

		/// <summary>
		/// Here the URL is only printed; Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);

		public static void Quit() => Engine.quitting = true;
	}

	// Kept in a file under persistentDataPath, one "key<TAB>value" a line.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static string file => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		static Dictionary<string, string> all => prefs ??= File.Exists(file)
			? File.ReadAllLines(file).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
			: new Dictionary<string, string>();

		public static bool HasKey(string key) => all.ContainsKey(key);
		public static int GetInt(string key) => all.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : 0;
		public static string GetString(string key) => all.TryGetValue(key, out string v) ? v : "";
		public static void SetInt(string key, int value) => all[key] = value.ToString(CultureInfo.InvariantCulture);
		public static void SetString(string key, string value) => all[key] = value;

		public static void Save()
		{
			if (prefs == null)
				return;
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(file, prefs.Select(p => p.Key + "\t" + p.Value));
		}

		internal static void unload() => prefs = null;
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();

		// The host registers a prefab: it leaves the scene and is only copied from.
		public static void Register(string path, GameObject prefab)
		{
			Engine.roots.Remove(prefab);
			assets[path] = prefab;
		}

		public static Object Load(string path) => assets.GetValueOrDefault(path);

		// A sprite that no art stands for is a blank placeholder named after the path's last part.
		public static T Load<T>(string path) where T : Object =>
			Load(path) as T ?? (typeof(T) == typeof(Sprite) ? (T)(Object)new Sprite { name = path.Substring(path.LastIndexOf('/') + 1) } : null);
	}

	public class TextAsset : Object
	{
		public string text { get; }
		public TextAsset(string text) => this.text = text;
	}

	public class AudioClip : Object { }

	public enum TextureFormat { BGRA32 }

	public class Texture2D : Object
	{
		public int width, height;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Only the image's size is read here; Unity also loads the pixels into the texture.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			try
			{
				ImageResult image = ImageResult.FromMemory(data);
				width = image.Width;
				height = image.Height;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;

		/// <summary>
		/// The rect, pivot and pixels per unit are ignored here; Unity cuts the sprite from that
		/// rect of the texture.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
			new Sprite { name = "", texture = texture };
	}
}
