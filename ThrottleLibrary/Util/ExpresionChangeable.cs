/*
 * Evaluates an arithmetic expression after its placeholders are expanded, formats the result, and
 * caches it as text. The constructor collects the dependencies and computes the first value.
 * RegisterUpdate stores the pool and subscribes to each dependency. c_Changed re-evaluates and
 * raises Changed on the pool's thread, but only when the text has changed. GetValue returns the
 * cached text without evaluating again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ThrottleLibrary.Util
{
   public class ExpresionChangeable : Changeable
   {
      private String value;
      private String format;
      private String original = "";
      private ListenerPool ListenerPool;
      public List<Changeable> dependencies;

      public void SetValue(object val)
      {
         value = (String)val;
      }

      public ExpresionChangeable(String o, String format)
      {
         this.format = format;
         // "$$$$$" comes from pReplaceSpecial escaping commas inside a nested placeholder. It is
         // turned back into commas before expansion.
         original = o.Replace("$$$$$", ",");
         // The expanded text is discarded here; this call only fills dependencies.
         StateHelper.ReplaceSpecial(original, out dependencies, null).ToString();
         UpdateValue();
      }

      private void c_Changed(Changeable sender, ThrottleChangedEventsArgs args)
      {

         // The value computed in the constructor makes value non-null before the first dependency
         // change.
         String oldValue = value;
         UpdateValue();
         // Changes are compared as formatted text. A dependency change that leaves the result at
         // the same text, for example 2.49 and 2.51 under "0", raises nothing.
         if (!oldValue.Equals(value))
         {
            if (this.ListenerPool.InvokeRequired)
            {
                this.ListenerPool.Invoke(new PlatformAPIs.VoidDelegate(RaiseChange));

            }
            else
            {
               RaiseChange();
            }

         }
      }

      private void UpdateValue()
      {
         if (format != null)
         {
            // A non-null format is passed to ToString of the evaluated result, and a null format
            // uses its default text.
            value = new EvaluateExpression.ExpressionTree(StateHelper.ReplaceSpecial(original).ToString()).Evaluate().ToString(format);
         }
         else
         {
            value = new EvaluateExpression.ExpressionTree(StateHelper.ReplaceSpecial(original).ToString()).Evaluate().ToString();
         }
      }

      public event ThrottleChangedEventHandler Changed;

      public Object GetValue()
      {
         return value;
      }

      public void RaiseChange()
      {
         if (Changed != null)
         {
            Changed(this, null);
         }
      }

      public void RegisterUpdate(ListenerPool lp)
      {
        this.ListenerPool = lp;
         foreach (Changeable c in dependencies)
         {
            c.Changed += new ThrottleChangedEventHandler(c_Changed);
            c.RegisterUpdate(lp);
         }
      }

      public void UnregisterUpdate(ListenerPool lp)
      {
         try
         {
            foreach (Changeable c in dependencies)
            {
               // Each dependency is detached before it is unregistered from the pool. Any
               // exception ends the loop silently, leaving later dependencies registered.
               c.Changed -= new ThrottleChangedEventHandler(c_Changed);
               c.UnregisterUpdate(lp);
            }
         }
         catch (Exception ex)
         {
         }
      }
   }
}
