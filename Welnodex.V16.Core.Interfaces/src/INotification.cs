/*
 * Declares one call to show a local notification with a title, text and time.
 */
using System;
namespace Welnodex.V16.Core.Interfaces
{
  public interface INotification
  {
    void LocalNotification(string title, string text, DateTime time);
  }
}
