using UnityEngine;

namespace Lanviria
{
  /// <summary>
  /// Flags for drawing a serialized list in the inspector; every part is shown unless switched off.
  /// </summary>
  public class ListAttribute: PropertyAttribute
  {
    public bool showButtons = true;          // Draw the Add & Remove buttons?
    public bool showSize = true;             // Will the list draw the size box?
    public bool showListLabel = true;        // Render the Label of the List?
    public bool showElementLabels = true;    // Render the Label of the list elements?

    public ListAttribute()
    {}
  }
}
