/*
 * Raises the point at which pixel information should be shown.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;

namespace DrawingTool.Tools.Interface;

public interface IPixelInfoViewer
{
    event Action<Point> ViewPixelAtPoint;
}
