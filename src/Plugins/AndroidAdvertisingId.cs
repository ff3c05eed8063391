/*
 * Fetches the device advertising ID once through a Java helper object and hands it to every
 * caller. Init must run first outside the editor, or RequestId throws. RequestId either answers at
 * once from the cached id, or queues the callback and starts a single Java request. That request's
 * completion runnable, Callback, stores the id and drains the queue. In the editor no Java object
 * is created and callers get null.
 */
namespace Plugins
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public static class AndroidAdvertisingId
    {
        private static List<Action<string>> callbacks = new List<Action<string>>();
        /// <summary>
        /// Becomes true only in Callback; from then on RequestId answers from id and never touches
        /// the queue.
        /// </summary>
        private static bool hasId = false;
        private static string id = null;
        private static AndroidJavaObject advertisingIdObject;
        private static bool requestedId = false;

        private static void Callback()
        {
            UnityEngine.Debug.Log("AndroidAdvertisingId.Callback");
            hasId = true;
            id = advertisingIdObject.Call<string>("getId", new object[0]);
            UnityEngine.Debug.Log("AdvertisingId: " + id);
            foreach (Action<string> action in callbacks)
            {
                action(id);
            }
            // Dropping the queue relies on hasId being set above, which keeps RequestId from
            // adding to it afterwards.
            callbacks = null;
        }

        public static void Init()
        {
            UnityEngine.Debug.Log("AndroidAdvertisingId.Init");
            if (!Application.isEditor && (advertisingIdObject == null))
            {
                advertisingIdObject = new AndroidJavaObject("com.torralio.androidlibs.googleplayservices.AdvertisingId", new object[0]);
                advertisingIdObject.Call("init", new object[0]);
            }
        }

        public static void RequestId(Action<string> cb)
        {
            UnityEngine.Debug.Log("AndroidAdvertisingId.RequestId");
            if (Application.isEditor)
            {
                cb(null);
            }
            else
            {
                if (advertisingIdObject == null)
                {
                    throw new Exception("call Init");
                }
                if (hasId)
                {
                    cb(id);
                }
                else
                {
                    callbacks.Add(cb);
                    // Callers arriving while a request is in flight are only queued, so the Java
                    // side sees a single request.
                    if (!requestedId)
                    {
                        requestedId = true;
                        advertisingIdObject.Call("requestId", new object[] { new AndroidJavaRunnable(AndroidAdvertisingId.Callback) });
                    }
                }
            }
        }
    }
}
