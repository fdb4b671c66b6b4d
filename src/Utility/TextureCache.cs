using System;
using UnityEngine;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace Utility
{
    /// <summary>
    /// A MonoBehaviour independents Texture loader and Cacher.
    /// USAGE:
    ///  TextureCache.GetTexture2D("https://www.google.com.au/images/branding/googlelogo/2x/googlelogo_color_272x92dp.png", (tex) => myImage.texture=tex)
    ///  TextureCache.GetTexture2D("https://www.google.com.au/images/branding/googlelogo/2x/googlelogo_color_272x92dp.png", (tex) => return new Sprite(tex, new Rect(0,0,tex.width,tex.height), new Vector2(0,0)));
    /// </summary>
    public static class TextureCache
    {
        /// <summary>
        /// A monobehaviour that can perform coroutine as usual and delegates it's responsibilty to this Utility class functions.
        /// 
        /// COUPLING: This Monobehaviour must have default prefab and should be added to first object which starts
        /// the behaviour of caching textures from the web. Else it would create a new StaticCoroutinePipe and then might add
        /// an extra prefab in every scene using this code.
        /// </summary>
        class CoRoutinePipe : MonoBehaviour
        {
            /// <summary>
            /// Quitting destroys every cached texture and empties the pending callback lists.
            /// </summary>
            void OnApplicationQuit()
            {
                CleanUp();
            }

            public IEnumerator LoadTextureFromURL(string url, string cacheName, string cachePath, Action<Texture2D> onComplete)
            {
                var www = new WWW(url);
                var timer = 0f;

                // Polls once per frame. The timeout adds up Time.deltaTime, so it counts frame
                // time and not wall-clock time.
                while (!www.isDone && www.error == null && timer < timeOut)
                {
                    progress = www.progress;
                    timer += Time.deltaTime;
                    yield return 0;
                }

                Texture2D texture = null;
                // Only a successful download inside the timeout is cached, both in memory and as
                // raw bytes on disk. Any other outcome passes null to onComplete.
                if (string.IsNullOrEmpty(www.error) && timer < timeOut)
                {
                    texture = www.texture;
                    cache[cacheName] = texture;
                    var dir = Path.GetDirectoryName(cachePath);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    File.WriteAllBytes(cachePath, www.bytes);
                }
                else if (string.IsNullOrEmpty(www.error))
                {
                    // The format string has no placeholder, so the url argument is not printed.
                    Debug.LogErrorFormat("Error loading texture: TIME OUT", url);
                }
                else
                {
                    Debug.LogErrorFormat("Error loading texture: {0}", www.error);
                }

                onComplete(texture);
                // The callback runs before Dispose, so texture and bytes are read from www before
                // it is released.
                www.Dispose();
            }
        }

        /// <summary>
        /// The instance.
        /// </summary>
        private static CoRoutinePipe coRoutinePipe;

        /// <summary>
        /// Time in seconds after which a cached file becomes old. Old Texture are re downloaded once this time period elapses from last download / access. 40 days is the
        /// facebook profile photo cache period. The default is 7 days.
        /// </summary>
        public static TimeSpan ExpirationPeriod = TimeSpan.FromDays(7);

        /// <summary>
        /// Time in seconds after which a cached file becomes purgable. This value is used as a threshold in calls to PurgeCache method. The default is 14 days.
        /// </summary>
        public static TimeSpan PurgeablePeriod = TimeSpan.FromDays(14);

        /// <summary>
        /// The progress.
        /// </summary>
        public static float progress;

        /// <summary>
        /// The timeout for a texture loading in seconds. The default is 30s.
        /// </summary>
        private static float timeOut = 30f;

        /// <summary>
        /// The cached texture collection.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

        /// <summary>
        /// A collection of Action<Texture2D> to callback. The value is 
        /// dictionary with collection of callback to perform once a particular url is loaded. '
        /// This queue prevents the same texture to be downloaded multiple times.
        /// </summary>
        private static readonly Dictionary<string, List<Action<Texture2D>>> queue = new Dictionary<string, List<Action<Texture2D>>>();

        /// <summary>
        /// The RootPath under which all cache Texture will be saved.
        /// </summary>
        public static string RootPath = string.Empty;

        /// <summary>
        /// A useful method to delete all the cached files which are older than the PurgeablePeriod from disk.
        /// </summary>
        public static void PurgeCache()
        {
            var root = Path.Combine(Application.temporaryCachePath, RootPath);
            // Age is measured from the file's creation time. ExpirationPeriod is measured the same
            // way, so later reads do not make a file newer.
            var purgableFiles = from filePath in Directory.GetFiles(root)
                                where DateTime.UtcNow.Subtract(File.GetCreationTimeUtc(filePath)) > PurgeablePeriod
                                select filePath;
            foreach (var filePath in purgableFiles)
            {
                Debug.LogFormat("Purging {0}", filePath);
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// helper method to fill a texture with some color which is not 0.
        /// </summary>
        /// <param name="t">Texture2D.</param>
        /// <param name="c">Color to fill.</param>
        public static void Fill(Texture2D t, Color c)
        {
            var p = t.GetPixels();
            for (var i = 0; i < p.Length; i++)
            {
                p[i] = c;
            }
            t.SetPixels(p);
            t.Apply();
        }

        /// <summary>
        /// Loads the texture of a url, from memory, from the local cache or from the web.
        /// </summary>
        /// <param name="url">URL.</param>
        /// <param name="onResult">On result.</param>
        public static void GetTexture2D(string url, Action<Texture2D> onResult)
        {
            if (coRoutinePipe == null)
            {
                // Uses the first CoRoutinePipe found in the scene, if any. Only when there is none
                // is a persistent TextureCacheHelper object created.
                coRoutinePipe = UnityEngine.Object.FindObjectOfType<CoRoutinePipe>();
                if (coRoutinePipe == null)
                {
                    coRoutinePipe = new GameObject().AddComponent<CoRoutinePipe>();
                    coRoutinePipe.name = "TextureCacheHelper";
                    UnityEngine.Object.DontDestroyOnLoad(coRoutinePipe);
                }
            }

            if (string.IsNullOrEmpty(url))
            {
                Debug.LogError("Trying to load Texture from an empty URL");
                progress = 1;
                // The callback always runs, even for an empty url, and receives null so the caller
                // is never left waiting.
                onResult.SafeInvoke(null);
                return;
            }

            var cacheName = url.ToMD5();
            if (cache.ContainsKey(cacheName))
            {
                progress = 1;
                onResult.SafeInvoke(cache[cacheName]);
                return;
            }

            var cachePath = Path.Combine(Path.Combine(Application.temporaryCachePath, RootPath), cacheName);
            if (File.Exists(cachePath))
            {
                Logger.Log("Image Cached");
                // A file within ExpirationPeriod is decoded straight into memory without
                // downloading it. An expired file is deleted and then downloaded again.
                if (DateTime.UtcNow.Subtract(File.GetCreationTimeUtc(cachePath)) <= ExpirationPeriod)
                {
                    // The 2x2 size is only a placeholder, because LoadImage resizes the texture to
                    // fit the image.
                    var newTexture = new Texture2D(2, 2);
                    var cachedBytes = File.ReadAllBytes(cachePath);
                    newTexture.LoadImage(cachedBytes);    // this image will auto-resize
                    cache[cacheName] = newTexture;
                    progress = 1;
                    onResult.SafeInvoke(cache[cacheName]);
                    return;
                }
                else
                {
                    File.Delete(cachePath);
                }
            }

            // Only the first request for a url starts a download. Later requests only add their
            // callback to the same list.
            if (!queue.ContainsKey(cacheName))
            {
                Logger.Log("Image not Cached");
                queue[cacheName] = new List<Action<Texture2D>>();
                queue[cacheName].SafeAdd(onResult);
                coRoutinePipe.StartCoroutine(coRoutinePipe.LoadTextureFromURL(url, cacheName, cachePath, (texture) =>
                {
                    // This lambda reads the shared queue when the download ends, so callbacks
                    // added during the download are also called.
                    foreach (var action in queue[cacheName])
                    {
                        action.SafeInvoke(texture);
                    }
                    queue[cacheName].Clear();
                    queue.Remove(cacheName);
                }));
            }
            // The first request's callback is added before the coroutine starts, which may call
            // back at once. A null onResult is not added.
            else queue[cacheName].SafeAdd(onResult);
        }

        /// <summary>
        /// Releases the textures being cached.
        /// </summary>
        private static void CleanUp()
        {
            foreach (var pair in cache)
            {
                UnityEngine.Object.Destroy(pair.Value);
            }
            cache.Clear();
            queue.Clear();
        }

        /// <summary>
        /// Safely adds the item to the colection.
        /// </summary>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <param name="list">List.</param>
        /// <param name="arg">Argument.</param>
        static void SafeAdd<T>(this List<T> list, T arg)
        {
            // Null entries are skipped, so the callback loop never holds null.
            if (arg != null) list.Add(arg);
        }

    }
}
