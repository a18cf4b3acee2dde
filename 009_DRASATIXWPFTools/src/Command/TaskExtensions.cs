using System;
using System.ServiceModel.Dispatcher;
using System.Windows;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.Command
{
   //---------------------------------------------------//
   public static class TaskExtensions
   {
      /// <summary>
      /// The task is awaited inside an async void method, so the caller does not wait for it;
      /// errors are caught and passed to errorHandler.
      /// </summary>
      public static async void FireAndForgetSafeAsync( this System.Threading.Tasks.Task task, IErrorHandler errorHandler )
      {
         try
         {
           await task;
         }
         catch(Exception ex)
         {
            errorHandler?.HandleError( ex );
         }
      }
   }
   //---------------------------------------------------//
}
