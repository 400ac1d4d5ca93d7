/*
 * Polls registered changeables and raises their change events when a value differs from the last
 * one seen. It also forwards Invoke and InvokeRequired to its LPParent, so listeners can marshal
 * work onto that owner's thread. Add stores the current value. Update walks keys in order and
 * compares each current value with the stored one, checking byte arrays element by element. On a
 * difference it stores the new value and calls RaiseChange.
 */
using System;
using System.Collections.Generic;
using Microsoft.WindowsMobile.Status;
using System.Diagnostics;
using Microsoft.WindowsMobile.PocketOutlook;


namespace ThrottleLibrary.Util
{
    public class ListenerPool
    {
        public bool InvokeRequired { get{ return lpp.InvokeRequired;}}

        private LPParent lpp;
        /// <summary>
        /// Holds the last value seen per changeable, written by Add and Update.
        /// </summary>
        public Dictionary<Changeable, Object> lista = new Dictionary<Changeable, object>();
        
        
        
        /// <summary>
        /// Update walks this list in order. Add and Remove lock it, but Update iterates it without
        /// the lock.
        /// </summary>
        public List<Changeable> keys = new List<Changeable>();


        public ListenerPool(LPParent lparent)
        {
            lpp = lparent;
        }


      public void Invoke(Delegate method)
      {
         lpp.Invoke(method);
      }

        public void Add(Changeable rl)
        {
            lock (keys)
            {
                keys.Add(rl);
            }

            // Adding the same changeable twice lists it twice in keys but keeps a single stored
            // value.
            lista[rl] = rl.GetValue();
        }

        public void Remove(Changeable rl)
        {
            lock (keys)
            {
                keys.Remove(rl);
            }
            lista.Remove(rl);
        }

        public void Update()
        {
            try
            {
                for (int i = 0; i < keys.Count; i++)
                {
                    Changeable rl = keys[i];
                    Object current = rl.GetValue();
                    try
                    {
                        // A null current value throws here. The exception is only logged and the
                        // changeable is skipped for this round.
                        Boolean change = !(current.Equals(lista[rl]));
                        /*byte[] array changes need to be tested directly */
                        if (current is byte[])
                        {
                            byte[] barr = (byte[])current;
                            // When the stored value is not a byte array, the Equals result above
                            // stands; byte arrays compare by reference through Equals.
                            if ((lista[rl] != null) && (lista[rl] is byte[]))
                            {
                                int j = 0;
                                // For example, stored {1,2} against current {1,3}: the lengths
                                // match, the second byte differs, so the change is raised.
                                Boolean equal = ((byte[])lista[rl]).Length == barr.Length; //Same number of bytes.
                                if (equal)
                                {
                                    foreach (byte b in (byte[])lista[rl])
                                    {
                                        equal &= (b == barr[j++]);
                                    }
                                }
                                change = !equal;
                            }

                        }

                        if (change)
                        {
                            lista[rl] = current;
                            rl.RaiseChange();

                        }
                    }
                    catch (KeyNotFoundException ex1)
                    {
                        // A changeable missing from lista is dropped from keys. Stepping i back
                        // keeps the next element from being skipped.
                        keys.RemoveAt(i--);
                        Debug.WriteLine("Error key not found:" + ex1, "Exception");

                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("Error Updating:" + ex, "Exception");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString(), "Error Updating");
            }
        }

        /// <summary>
        /// This is the owner the pool delegates thread marshalling to; the pool itself creates no
        /// threads.
        /// </summary>
        public interface LPParent
        {
            void Invoke(Delegate method);

            Boolean InvokeRequired { get; }
        }
    }
}
