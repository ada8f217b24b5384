/*
 * Runs the bulk encrypt/decrypt of user profile properties on a background thread and reports
 * whether a run is active. RunTask sets the flag under a lock and starts a thread on
 * EncryptDecryptJob. That job unpacks the boxed arguments, calls
 * Utils.EncryptDecryptAllUsersProfileData and clears the flag when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Fusion.EncryptedUserProfile.Components
{
    public class EncryptDecryptTask
    {
        private bool _running;
        public bool Running { get { return _running; } }

        public void RunTask(int portalId, List<string> propsForceEncrypt, List<string> propsForceDecrypt)
        {
            lock (this)
            {
                // A second call while a run is active throws instead of starting a parallel pass
                // over the same users.
                if (_running) throw new InvalidOperationException("The task is already running!");
                _running = true;
                object[] parameters = new object[] { portalId, propsForceEncrypt, propsForceDecrypt };
                var t = new Thread(this.EncryptDecryptJob);
                t.Start(parameters);
            }
        }

        public void EncryptDecryptJob(object parameters)
        {
            // ParameterizedThreadStart passes a single object, so the order here must match what
            // RunTask packs: portal id, encrypt list, then decrypt list.
            object[] parms = (object[])parameters;
            int portalId = (int)parms[0];
            List<string> propsForceEncrypt = (List <string>)parms[1];
            List<string> propsForceDecrypt = (List<string>)parms[2];

            try
            {
                Utils.EncryptDecryptAllUsersProfileData(portalId, propsForceEncrypt, propsForceDecrypt);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Cleared in finally so Running returns false even after an exception, letting
                // RunTask start a new run.
                _running = false;
            }
        }

    }
}
