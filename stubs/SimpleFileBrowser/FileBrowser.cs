// Working replacement for the SimpleFileBrowser asset that DemoCaller calls; the asset can't be had.
// It lists a folder's files with the asked extensions as child entries, one Button each.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SolvaRel.SimpleFileBrowser.Scripts
{
	public enum FileBrowserMode { Load }

	public enum ViewMode { Landscape }

	public class FileBrowser : MonoBehaviour
	{
		public event Action<string> OnFileSelect;

		private string folder;

		public void SetupFileBrowser(ViewMode viewMode, string path, string canvasName)
		{
			this.folder = path == "" ? Directory.GetCurrentDirectory() : path;
		}

		public void OpenFilePanel(string[] extensions)
		{
			string[] files = Directory.GetFiles(this.folder)
				.Where(file => extensions.Contains(Path.GetExtension(file).TrimStart('.').ToLowerInvariant())).ToArray();
			Array.Sort(files, new AlphanumComparatorFast());
			foreach (string file in files)
			{
				GameObject entry = new GameObject(Path.GetFileName(file));
				entry.transform.SetParent(base.transform);
				entry.AddComponent<Button>().onClick.AddListener(() => this.Select(file));
			}
		}

		private void Select(string path)
		{
			this.OnFileSelect?.Invoke(Path.GetFullPath(path));
			Destroy(base.gameObject);
		}
	}
}
