using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace WindowsApp1.My {
   /// <summary>
   /// The VB My.MyProject: default form instances, created on first use and again after disposal,
   /// and the program's start.
   /// </summary>
   [StandardModule]
   internal sealed class MyProject {
      internal static class Forms {
         private static FormMain m_FormMain;
         private static FormCOMS m_FormCOMS;

         public static FormMain FormMain => Instance(ref m_FormMain);

         public static FormCOMS FormCOMS => Instance(ref m_FormCOMS);

         private static T Instance<T>(ref T instance) where T : Form, new() {
            if (instance == null || instance.IsDisposed) {
               instance = new T();
            }
            return instance;
         }
      }

      [STAThread]
      public static void Main() {
         Application.EnableVisualStyles();
         Application.Run(Forms.FormMain);
      }
   }
}
