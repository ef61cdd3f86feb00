/*
 * Tracks top-bar value items for gear sensors, keyed by item name, and adds them to or removes
 * them from the window manager's top bar. Register builds an item pointing at the matching
 * sensor's value path, keeps any previous item's visibility, and queues removal of that old item.
 * It then queues the add on the window's dispatcher at input priority. Both operations are queued
 * at the same priority, so the removal runs before the add, and by then the add's key check no
 * longer sees the old item. Without a window manager nothing happens.
 */
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using Lornevia.MenuManagement;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;

namespace Lornevia.EquipmentManagement
{
    public class TopBarRegistrator
    {
        private IWindowManager windowManager;
        private Dictionary<string, TopValueItem> topValueItems = new Dictionary<string, TopValueItem>();
        public TopBarRegistrator(IWindowManager windowManager)
        {
            this.windowManager = windowManager;
        }

        public void Register(string sensorName, SortedDictionary<string, Sensor> sensorDictionarySorted)
        {
            if(this.windowManager != null)
            {
                foreach(Sensor sensor in sensorDictionarySorted.Values)
                {
                    if(sensor.sensorName == sensorName)
                    {
                        string itemPath = EKText.FishingGearManagerString +"/"+ sensor.SensorListName + "/" + sensor.SensorKey + "/" + EKText.SensorValueString;
                        TopValueItem valueItem = new TopValueItem(sensorName, itemPath, TopValueItem.ValueType.Number, TopValueItem.UnitType.Degree, false);
                        // An existing item with the same name passes its visibility on to the new
                        // item before its removal is queued.
                        if(topValueItems.ContainsKey(valueItem.ItemName))
                        {
                            TopValueItem oldValueItem = topValueItems[valueItem.ItemName];
                            if(oldValueItem != null)
                            {
                                valueItem.IsVisible = oldValueItem.IsVisible;
                                UnRegister(oldValueItem);
                            }
                        }

                        // If the window manager is not a Window, the loop ends without queuing an
                        // add.
                        Window win = this.windowManager as Window;
                        if(win == null)
                            break;

                        win.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                            new DispatcherOperationCallback(state => 
                                {
                                    // The check runs inside the callback because the dictionary is
                                    // only changed by dispatcher callbacks, and it drops
                                    // duplicates that were queued earlier.
                                    if(!this.topValueItems.ContainsKey(valueItem.ItemName))
                                    {
                                        this.topValueItems.Add(valueItem.ItemName, valueItem);
                                        this.windowManager.TopBar.TopBarValues.RegisterItem(valueItem);
                                    }
                                    return null;
                                }), null);
                        // Only the first sensor whose name matches gets registered.
                        break;
                    }
                }
            }
        }

        public void UnRegister(TopValueItem menuItemNode)
        {
            if(this.windowManager != null)
            {
                Window win = this.windowManager as Window;
                if(win != null)
                {
                    win.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                        new DispatcherOperationCallback(state => 
                            {
                                this.windowManager.TopBar.TopBarValues.UnRegisterItem(menuItemNode);
                                this.topValueItems.Remove(menuItemNode.ItemName);
                                return null;
                            }), null);
                }
            }
        }

        /// <summary>
        /// Unlike the single-item overload, this works directly on the calling thread instead of
        /// through the dispatcher, and it empties the dictionary afterwards.
        /// </summary>
        public void UnRegister()
        {
            if(this.windowManager != null)
            {
                foreach(IMenuItemNode menuItemNode in this.topValueItems.Values)
                {
                    this.windowManager.TopBar.TopBarValues.UnRegisterItem(menuItemNode);
                }
                topValueItems.Clear();
            }
        }
    }
}
