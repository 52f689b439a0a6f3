/*
 * Event data naming the GroupDetail whose tile raised the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using QuasaRo.Models;

namespace QuasaRo
{
    public class GroupEventArgs :  EventArgs
    {
        public GroupDetail Group { get; set; } 
    }
}
