/*
 * A reference-counted loading overlay. Each IncrementRefCount shows the shared loading message
 * with the given text, and the message closes only when matching DecrementRefCount calls bring the
 * count back to zero.
 */
using UnityEngine;

namespace Lanviria
{
  public class LoadingBlockerSystem : MonoBehaviour
  { //---------------------------------------------------------------------//
    // Static Member Variables
    //---------------------------------------------------------------------//
    private static LoadingBlockerSystem m_Instance;

    //---------------------------------------------------------------------//
    // Private Member Variables
    //---------------------------------------------------------------------//
    private GenericGuiLoadingMessage   m_GenericGuiLoadingMessage;
    /// <summary>
    /// Two increments then one decrement leave the count at 1 with the message still up; a second
    /// decrement closes it.
    /// </summary>
    private int                   m_RefCount;
  
    //---------------------------------------------------------------------//
    // Properties (Public)
    //---------------------------------------------------------------------//
    public static LoadingBlockerSystem instance
    {
      get 
      { if(m_Instance == null)
        { GameObject main = Main.instance.gameObject;
          
          if(main != null)
          { m_Instance = main.AddComponent<LoadingBlockerSystem>(); }
          else
          { Helpers.LogError("No 'Main' Gob found");}
        }
        
        return m_Instance;
      }
    }
  
    //---------------------------------------------------------------------//
    // Methods (Public)
    //---------------------------------------------------------------------//
    public void IncrementRefCount(string message_)
    { m_RefCount++;
      TriggerLoadingMessage(message_);
    }

    public void DecrementRefCount()
    { m_RefCount--;
      // Clamping stops an unmatched decrement from leaving the count negative. A negative count
      // would mean the next increment still left it at zero or below, so that increment's own
      // decrement would not be paired with it.
      if(m_RefCount <= 0)
      { m_RefCount = 0;
        CloseLoadingMessage();
      }
    }

    //---------------------------------------------------------------------//
    // Methods (Private)
    //---------------------------------------------------------------------//
    private void TriggerLoadingMessage(string message_)
    { 
      if(m_GenericGuiLoadingMessage == null) 
      { m_GenericGuiLoadingMessage = GenericGuiLoadingMessage.Create(); }

      // Runs on every increment, so a nested load replaces the text with its own message.
      m_GenericGuiLoadingMessage.Trigger(message_);
    }

    private void CloseLoadingMessage()
    {
      if(m_GenericGuiLoadingMessage != null) 
      { m_GenericGuiLoadingMessage.Close();
        // Set to null after closing so the next increment creates a fresh message.
        m_GenericGuiLoadingMessage = null;
      }
    }
  }
}
