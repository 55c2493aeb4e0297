/*
 * Opens a file browser from a prefab for picking png, jpg or jpeg images, and logs the path of
 * each selected file.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolvaRel.SimpleFileBrowser.Scripts
{
	public class DemoCaller : MonoBehaviour
	{
		private void Start()
		{
		}

		public void OpenFileBrowser()
		{
			this.OpenFileBrowser(FileBrowserMode.Load);
		}

		private void OpenFileBrowser(FileBrowserMode fileBrowserMode)
		{
			// The browser is parented to this object's transform, so destroying this object also
			// destroys it.
			GameObject fileBrowserObject = Instantiate(this.FileBrowserPrefab, this.transform);
			fileBrowserObject.name = "FileBrowser";
			FileBrowser fileBrowser = fileBrowserObject.GetComponent<FileBrowser>();
			fileBrowser.SetupFileBrowser(ViewMode.Landscape, "", "Canvas");
			fileBrowser.OpenFilePanel(new string[]
			{
				"png",
				"jpg",
				"jpeg"
			});
			// The handler only writes the chosen path to the log.
			fileBrowser.OnFileSelect += this.LoadFileUsingPath;
		}

		private void LoadFileUsingPath(string path)
		{
			Debug.Log("Loading " + path);
		}

		public GameObject FileBrowserPrefab;
	}
}
