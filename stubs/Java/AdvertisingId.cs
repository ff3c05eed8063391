/*
 * Stand-in for the game's Java advertising-id plug-in: the stand-in device's advertising id is a
 * random UUID made on the first request.
 */
using System;
using UnityEngine;

namespace Java
{
    public class AdvertisingId
    {
        private string id;

        public void init()
        {
        }

        public void requestId(AndroidJavaRunnable done)
        {
            this.id = this.id ?? Guid.NewGuid().ToString();
            done();
        }

        public string getId() { return this.id; }
    }
}
