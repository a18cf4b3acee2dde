/*
 * Keeps objects in first-in, first-out order in a list bounded by maxElem. Write appends to the
 * end, and when the bound is exceeded it drops the oldest entry. Read removes items from the
 * front.
 */
using System;
using System.Collections;


namespace Utils
  {
    /// <summary>
    /// FIFO-Klasse mit Überlauf-Schreiben-Lesen Exception
    /// </summary>
    public class Fifo
      {
        ArrayList buff;
        private int fMaxElem;

        public Fifo(int maxElem)
          {
            buff = new ArrayList(maxElem);
            fMaxElem = maxElem;
          }
        public int MaxElem { get { return  fMaxElem; } }
        
        public bool Write(Object obj)
          {
            bool ret = true;
            buff.Add(obj);
            // A maxElem of zero or less means there is no bound. Otherwise an overflow drops the
            // oldest item and Write returns false.
            if (fMaxElem > 0)
              {
                if (buff.Count > fMaxElem)
                  {
                    buff.RemoveAt(0);
                    ret = false;
                  }

              }
            return ret;
          }
        /// <summary>
        /// Leert den Fifo.
        /// </summary>
        public void Clear()
          {
            buff.Clear();
          }
        public bool Read(out Object obj)
          { // Liefert true falls noch was im FIFo, sonst false
            // On an empty FIFO, obj is null and false is returned.
            bool ret = (this.GetCount() > 0);
            obj = null;
            if (ret)
              {
                obj = buff[0];
                buff.RemoveAt(0);
              }

            return ret;
        }
        public int GetCount()
          {
            return buff.Count;
          }

      }
  }
