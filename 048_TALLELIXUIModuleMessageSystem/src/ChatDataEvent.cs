/*
 * Serializable UnityEvent carrying an S_ChatData payload, usable as an Inspector event field.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using TALLELIX.LibrariesExtensions.ListExtension;

namespace TALLELIX.UIModule.MessageSystem
{
  [Serializable]
  public class ChatDataEvent : UnityEvent<S_ChatData> { }

}
