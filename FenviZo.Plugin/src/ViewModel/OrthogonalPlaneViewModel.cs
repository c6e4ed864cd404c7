/*
 * Plain data types: a plane rectangle with position, size and per-axis scale, and a holder that
 * pairs a raw native pointer with an aligned one.
 */
using System;
using System.Text.Json;
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using FenviZo.Shared.Event;
using System.Runtime;
using Telerik.Windows.Controls;
using System.Collections.Concurrent;

namespace FenviZo.Plugin.ViewModel
{
    public struct PlaneRect
    {
        public double x;
        public double y;
        public double w;
        public double h;
        public double scaleX;// x轴缩放比
        public double scaleY;
    }

    public class AlignedPointerStruct
    {
        // 原始指针
        public nint RawPointer;
        // 对齐后的指针
        public nint AlignedPointer;
    }
}
