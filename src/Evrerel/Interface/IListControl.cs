/*
 * Data source contract for a sectioned scrolling list. The list asks for section and item counts,
 * then creates a header or item control for each visible slot and asks the source for spacing.
 * Before destroying a control, it asks the source whether it may. Clicks on headers, items and
 * empty space are passed back by section and index.
 */
using System.Linq;
using Evrerel.Interface;
using UnityEngine;

namespace Evrerel.Interface {
////////////////////////////////////////////////////////////////
// ListControl creates inside a scrollable list
// Concrete creator should inhirit this class and implement the methods inside
//
public interface IListControl {
    // Get the list quantity values
    int SectionCount();
    int ItemCount(int section);

    // Create gui object from the list. if can't, return null
    Control CreateHeader(int section);
    /// <summary>
    /// Items are addressed by section plus an index within that section.
    /// </summary>
    Control CreateItem(int section, int index);
    
    // Check if the gui item can be destroyed by ListControl.
    // Return true if can, else false.
    bool WillHeaderDestroy(Control ctrl, int section);
    bool WillItemDestroy(Control ctrl, int section, int index);
    
    // Get the space size between items 
    float GetHeaderSpace(int section);
    float GetItemSpace(int section, int index);
    
    // call click on item event in the client
    void OnItemClick(int section, int index);
    void OnHeaderClick(int section);
    // click on empty space
    void OnBesideClick();
}
}
