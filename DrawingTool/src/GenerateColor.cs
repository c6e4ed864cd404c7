/*
 * Hands out shape colours from a fixed list of eight translucent colours. Each read of Current
 * returns the next colour, and after the last one it wraps back to the first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DrawingTool
{
    /// <summary>
    /// common object color
    /// </summary>
    public class GenerateColor
    {
        /// <summary>
        /// An alpha of 200 out of 255 keeps each colour partly see-through.
        /// </summary>
        private static readonly List<Color> ColorList = new List<Color>()
        {
            Color.FromArgb(200, 102, 204, 204),
            Color.FromArgb(200, 204, 255, 102),
            Color.FromArgb(200, 255, 153, 204),
            Color.FromArgb(200, 255, 153, 153),
            Color.FromArgb(200, 255, 102, 102),
            Color.FromArgb(200, 153, 204, 102),
            Color.FromArgb(200, 141, 102, 153),
            Color.FromArgb(200, 255, 153, 0),
        };

        private static IEnumerable<Color> GetAvailableColor()
        {
            int index = 0;
            while (true)
            {
                // Wrapping at the end makes the sequence endless, so Skip never runs out of items.
                if(index == ColorList.Count) index = 0;

                yield return ColorList[index++] ;
            }
        }

        private static int _currentColorIndex = 0;


        /// <summary>
        /// Get current color
        /// </summary>
        public static Color Current
        {
            get
            {
                // This reset keeps the index between 0 and 7. Eight reads return every colour
                // once, and the ninth read returns the first colour again. The static counter is
                // shared by all callers.
                if (_currentColorIndex == ColorList.Count) _currentColorIndex = 0;
                // Each read starts a new enumeration and skips to the index. The index is
                // incremented only after it has been used.
                return GetAvailableColor().Skip(_currentColorIndex++).Take(1).First();
                
            }
            
        }
    }
}
