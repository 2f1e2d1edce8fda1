/*
 * Loads every .jpg file from the Wallpapers folder under StreamingAssets into sprites in the
 * background and shows them one at a time with wrap-around scrolling. Saving takes two steps. The
 * parameterless SaveWallpaper builds a target folder under the user's documents and opens the
 * confirmation window. That window calls back into SaveWallpaper(string), which copies the current
 * file there. File names and sprites share indices, so _currentIndex selects both.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Belmera.Common.Events;
using Belmera.Common.Localization;
using Belmera.Utils.Singleton;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Main
{
    public class Wallpapers : Window
    {
        [SerializeField]
        private Image _image;
        
        [SerializeField]
        private WallpaperConfirmation _confirmationWindow;

        private string[] _wallpapersNames;

        private Sprite[] _wallpapers;

        private int _currentIndex;

        private void Awake()
        {
            var pathToStreamingAssets = Path.Combine(Application.streamingAssetsPath, "Wallpapers");
            var files = Directory.GetFiles(pathToStreamingAssets, "*.*");
            // Matching checks the end of the lower-cased path, so "photo.JPG" is included.
            _wallpapersNames = files.Where(file => file.ToLower().EndsWith("jpg")).ToArray();
            _wallpapers = new Sprite[_wallpapersNames.Length];
            // Loading runs as a coroutine, so each sprite slot stays null until its file has
            // loaded. Showing a slot before then gives an empty image.
            StartCoroutine(LoadImages());
        }

        private IEnumerator LoadImages()
        {
            for (int i = 0; i < _wallpapersNames.Length; i++)
            {
                var path = _wallpapersNames[i];
                var localFile = new WWW("file://" + path);
                yield return localFile;
                // LoadImageIntoTexture resizes the 1×1 texture to the loaded image's size.
                var texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                localFile.LoadImageIntoTexture(texture);
                var sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);
                _wallpapers[i] = sprite;
                Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Events.EventManager>.Instance.DispatchEvent(new LocalizationEvent(LocalizationEventType.EventLoaded));
            }
        }

        public override void Show()
        {
            base.Show();
            ShowCurrent();
        }

        public void Scroll(int direction)
        {
            _currentIndex += direction;
            // The index wraps both ways: with 5 wallpapers, scrolling back from 0 goes to 4 and
            // scrolling forward from 4 goes to 0.
            if (_currentIndex < 0)
            {
                _currentIndex = _wallpapersNames.Length - 1;
            }
            else if (_currentIndex > _wallpapersNames.Length - 1)
            {
                _currentIndex = 0;
            }
            ShowCurrent();
        }

        public void SaveWallpaper()
        {
            var path = System.Environment.GetFolderPath (System.Environment.SpecialFolder.MyDocuments);
            // On macOS the documents folder is built as Documents inside the Personal folder
            // instead.
            if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
            {
                path = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "Documents");
            }

            var folderName = Application.productName;
            // The loop walks the product name backwards so that removing a character does not
            // shift the ones still to check. Only letters, digits and whitespace are kept, so
            // "Heroes: Part 2!" becomes "Heroes Part 2".
            for (int i = folderName.Length - 1; i >= 0; i--)
            {
                if (!char.IsLetterOrDigit(folderName[i]) && !Char.IsWhiteSpace(folderName[i]))
                {
                    folderName = folderName.Remove(i, 1);
                }
            }
            path = Path.Combine (path, folderName);
            _confirmationWindow.Show(path);
        }

        public void SaveWallpaper(string documentsPath)
        {
            if (!Directory.Exists(documentsPath))
            {
                Directory.CreateDirectory(documentsPath);
            }
            // The copy keeps the original file name and overwrites any existing file with that
            // name.
            File.Copy(_wallpapersNames[_currentIndex], Path.Combine(documentsPath, Path.GetFileName(_wallpapersNames[_currentIndex])), true);
        }

        private void ShowCurrent()
        {
            _image.preserveAspect = true;
            _image.sprite = _wallpapers[_currentIndex];
        }
    }
}
