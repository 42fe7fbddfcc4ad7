/*
 * Shares and saves media on Android through Unity's Java bridge. Images and videos are written to
 * files and then either offered to other apps through an ACTION_SEND chooser, or copied into an
 * app-named folder under the public Pictures directory and registered with the media scanner.
 * Callers observe progress through the UnityAction properties, which each operation invokes
 * synchronously and only when set. The current activity is looked up once and cached in a static
 * field used by Share, RefreshGallery and ShowToast.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace EvviVan
{
    public abstract class NS_VideoSharer : MonoBehaviour, IVideoSharer, IImageSharer, IGalleryController
    {
        /// <summary>
        /// This field is shared by every instance, filled once by currentActivity and never
        /// cleared.
        /// </summary>
        private static AndroidJavaObject _currentActivity;

        protected NS_VideoSharer() { }

        // NOTE: Transaction callbacks
        public UnityAction OnVideoSharingStarted { get; set; }

        public UnityAction OnVideoSharingFinished { get; set; }

        public UnityAction OnImageSharingStarted { get; set; }

        public UnityAction OnImageSharingFinished { get; set; }
        
        public UnityAction OnGallerySaveImageStarted { get; set; }
        
        public UnityAction OnGallerySaveImageSucceeded { get; set; }
        
        public UnityAction OnGallerySaveImageFailed { get; set; }

        public UnityAction OnGallerySaveVideoStarted { get; set; }
        
        public UnityAction OnGallerySaveVideoSucceeded { get; set; }
        
        public UnityAction OnGallerySaveVideoFailed { get; set; }
        

        /// <summary>
        /// Save an existing video file in the gallery.
        /// video path argument must contains the extension at the end of the path.
        /// </summary>
        /// <param name="videoURL">Video file path.</param>
        public void SaveVideoToGallery(string videoURL)
        {
            DebugManager.Log("[NS_VideoSharer] SaveVideoToGallery: " + videoURL);
            // Started fires before any work. If reading or writing throws, the exception
            // propagates and Succeeded does not fire.
            if (OnGallerySaveVideoStarted != null) OnGallerySaveVideoStarted();

            string path = videoURL.Replace("file://", string.Empty);
            string extension = System.IO.Path.GetExtension(path);
            string filename =
                string.Format("Video-{0}{1}", DateTime.Now.ToString("yy-MM-dd-HH-mm-ss"), extension);
            // The whole video is read into memory and then written out as one copy.
            var bytes = System.IO.File.ReadAllBytes(path);
            SaveToGallery(filename, bytes);
            // A length of 1 is Android's long toast duration. The toast is posted to the UI thread
            // and may appear after this method returns.
            ShowToast(filename + " saved to gallery", 1);

            // This fires once the synchronous copy and the scan request return, not when the media
            // scanner finishes.
            if (OnGallerySaveVideoSucceeded != null) OnGallerySaveVideoSucceeded();
        }

        /// <summary>
        /// Save a texture2D in the gallery.
        /// </summary>
        /// <param name="texture">Texture2D to save in the gallery.</param>
        public void SaveImageToGallery(Texture2D texture)
        {
            DebugManager.Log("[NS_VideoSharer] SaveImageToGallery: " + texture.name);
            if (OnGallerySaveImageStarted != null) OnGallerySaveImageStarted();

            string filename =
                string.Format("Screenshot-{0}.png", DateTime.Now.ToString("yy-MM-dd-HH-mm-ss"));
            // EncodeToPNG needs a texture whose pixels are readable from script.
            var bytes = texture.EncodeToPNG();
            SaveToGallery(filename, bytes);
            ShowToast(filename + " saved to gallery", 1);

            if (OnGallerySaveImageSucceeded != null) OnGallerySaveImageSucceeded();
        }

        public void ShareImage(Texture2D texture, string subject, string text)
        {
            DebugManager.Log("[NS_VideoSharer] ShareImage: " + texture.name);

            if (OnImageSharingStarted != null) OnImageSharingStarted();

            // The shared image always goes to the same file in persistent data, so each share
            // overwrites the previous screenshot.
            string filename = "Screenshot.png";
            var bytes = texture.EncodeToPNG();
            var path = Path.Combine(Application.persistentDataPath, filename);

            File.WriteAllBytes(path, bytes);

            Share(subject, text, path, "image/png");

            // Finished fires right after the chooser is started, before the user has picked a
            // target or finished sharing.
            if (OnImageSharingFinished != null) OnImageSharingFinished();
        }

        #region IVideoSharer implementation

        public void ShareVideo(string pathUrl, string subject, string text)
        {
            DebugManager.Log("[NS_VideoSharer] ShareVideo: " + pathUrl);

            if (OnVideoSharingStarted != null) OnVideoSharingStarted();

            // NOTE: Gif files need to be shared differently
            string extension = Path.GetExtension(pathUrl);

            // Lowercasing lets .GIF match. Any other extension, including none, is sent with an
            // mp4 type.
            if (extension.ToLower() == ".gif")
            {
                Share(subject, text, pathUrl, "image/gif");
            }
            else
            {
                Share(subject, text, pathUrl, "video/mp4");
            }

            if (OnVideoSharingFinished != null) OnVideoSharingFinished();
        }

        /// <summary>
        /// Maps exact status strings to the gallery failure and success callbacks. The video and
        /// image checks are separate chains, and any other string is ignored.
        /// </summary>
        private void NativeMessageHandler(string callbackMessage)
        {
            if (callbackMessage == "Gallery_Video_Save_Failed")
            {
                if (OnGallerySaveVideoFailed != null) OnGallerySaveVideoFailed();
            }
            else if (callbackMessage == "Gallery_Video_Save_Succeeded")
            {
                if (OnGallerySaveVideoSucceeded != null) OnGallerySaveVideoSucceeded();
            }
            
            if (callbackMessage == "Gallery_Image_Save_Failed")
            {
                if (OnGallerySaveImageFailed != null) OnGallerySaveImageFailed();
            }
            else if (callbackMessage == "Gallery_Image_Save_Succeeded")
            {
                if (OnGallerySaveImageSucceeded != null) OnGallerySaveImageSucceeded();
            }
        }

        private void Share(string subject, string text, string path, string mimeType)
        {
            // A bare path gets a file scheme so that Uri.parse yields a file URI. Anything already
            // containing a scheme separator, such as a content URI, passes through unchanged.
            if (!path.Contains("://"))
                path = "file://" + path;
            var intentClass = new AndroidJavaClass("android.content.Intent");
            var intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            var uriClass = new AndroidJavaClass("android.net.Uri");
            var uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", path);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);
            intentObject.Call<AndroidJavaObject>("setType", mimeType);
            // Wrapping the intent in a chooser lets the user pick the receiving app, and the
            // subject is used as the chooser title.
            var jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, subject);
            currentActivity.Call("startActivity", jChooser);
        }
        #endregion

        /// <summary>
        /// Get current user android activity.
        /// </summary>
        public static AndroidJavaObject currentActivity
        {
            get
            {
                if (_currentActivity == null)
                {
                    var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    // The activity is read once from Unity's player class, and later calls reuse
                    // the cached value.
                    _currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
                }
                return _currentActivity;
            }
        }

        /// <summary>
        /// Saves a byte[] to the user gallery
        /// </summary>
        /// <param name='fileName'>
        /// File with extension.
        /// </param>
        /// <param name='bytes'>
        /// file file bytes.
        /// </param>
        /// <returns>
        /// The gallery path.
        /// </returns>
        private string SaveToGallery(string fileName, byte[] bytes)
        {
            var java_Environment = new AndroidJavaClass("android.os.Environment");
            // Builds a relative folder under the public Pictures directory named after the app,
            // giving Pictures/ followed by the product name.
            var android_DirectoryPictures = java_Environment.GetStatic<string>("DIRECTORY_PICTURES") + "/" + Application.productName;
            string path = java_Environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory").Call<string>("getAbsolutePath");

            if (!string.IsNullOrEmpty(android_DirectoryPictures))
            {
                path = Path.Combine(path, android_DirectoryPictures);
                // CreateDirectory also creates missing parents and does nothing if the folder
                // already exists.
                Directory.CreateDirectory(path);
            }

            var completeFilePath = Path.Combine(path, fileName);
            File.WriteAllBytes(completeFilePath, bytes);
            // Registers the new file so that gallery apps list it without a device rescan.
            RefreshGallery(completeFilePath);
            return completeFilePath;
        }

        private void RefreshGallery(string pathToRefresh)
        {
            // API level 19 is the KitKat boundary. From that level on, the file is handed to
            // MediaScannerConnection.scanFile; below it, a MEDIA_MOUNTED broadcast with the file
            // URI is sent instead.
            var sdkInt = new AndroidJavaClass("android.os.Build$VERSION").GetStatic<int>("SDK_INT");
            int kitkat = 19;
            if (sdkInt >= kitkat)
            {
                var jClass_MediaScannerConnection = new AndroidJavaClass("android.media.MediaScannerConnection");
                // Null MIME types let the scanner infer the type from the file, and a null
                // callback means no completion notice is received.
                jClass_MediaScannerConnection.CallStatic("scanFile",
                    currentActivity,
                    new[] { pathToRefresh },
                    null,
                    null);
            }
            else
            {
                var jClass_Uri = new AndroidJavaClass("android.net.Uri");
                var jObject_File = new AndroidJavaObject("java.io.File", pathToRefresh);
                var jObject_Uri = jClass_Uri.CallStatic<AndroidJavaObject>("fromFile", jObject_File);
                var jObject_Intent = new AndroidJavaObject("android.content.Intent",
                    "android.intent.action.MEDIA_MOUNTED",
                    jObject_Uri);

                currentActivity.Call("sendBroadcast", jObject_Intent);
            }
        }


        private void ShowToast(string text, int length = 0)
        {
            // Toasts must be created on Android's UI thread, so the work is wrapped in a runnable
            // and posted there instead of running on Unity's thread.
            var runnable = new AndroidJavaRunnable(delegate
            {
                var jClass_Toast = new AndroidJavaClass("android.widget.Toast");
                var jObject_Toast = jClass_Toast.CallStatic<AndroidJavaObject>("makeText", currentActivity, text, length);
                jObject_Toast.Call("show");
            });
            currentActivity.Call("runOnUiThread", runnable);
        }

        /// <summary>
        /// Queries the MediaStore image tables, external first and then internal, reading each
        /// row's file path and keeping png, jpg and jpeg files as file URLs. Any exception is
        /// logged, and the paths gathered before it are still returned.
        /// </summary>
        private List<string> GetAllGalleryImagePaths()
        {
            List<string> imagePaths = new List<string>();
            HashSet<string> extensions = new HashSet<string>()
            {
                ".png", ".jpg", ".jpeg"
            };

            try
            {
                AndroidJavaClass images = new AndroidJavaClass("android.provider.MediaStore$Images$Media");

                string[] projection = { "_data" };

                AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
                string[] locations = {"EXTERNAL_CONTENT_URI", "INTERNAL_CONTENT_URI"};

                foreach (var location in locations)
                {
                    AndroidJavaObject contentUri = images.GetStatic<AndroidJavaObject>(location);
                    AndroidJavaObject cursor = unityActivity.Call<AndroidJavaObject>("managedQuery", contentUri, projection, null, null, null);
                    // moveToFirst returns false for an empty result, so the loop body never runs.
                    bool result = cursor.Call<bool>("moveToFirst");
                    
                    while (result)
                    {
                        int dataColumnIndex = cursor.Call<int>("getColumnIndex", "_data");
                        string imageLocation = cursor.Call<string>("getString", dataColumnIndex);

                        // Extensions are compared lowercased, so .JPG and .Jpeg also match.
                        if (extensions.Contains(Path.GetExtension(imageLocation).ToLower()))
                        {
                            string pathURL = "file://" + imageLocation;
                            imagePaths.Add(pathURL);
                        }

                        result = cursor.Call<bool>("moveToNext");
                    }
                }
            }
            catch (Exception e)
            {
                DebugManager.LogError("[NS_VideoSharer] GetAllGalleryImagePaths failed: exception: " + e.Message);
            }

            return imagePaths;
        }
    }
}
