/*
 * Draws ".NET MAUI" in blue 10-point text at (50, 50) on a canvas rotated 45 degrees, ignoring
 * dirtyRect.
 */
using System;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
namespace Obtevan.AppViews
{
    public class GraphicsDrawable : IDrawable
    {
        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            try
            {
                canvas.FontColor = Microsoft.Maui.Graphics.Colors.Blue;
                canvas.FontSize = 10;
                canvas.Rotate(45);
                canvas.DrawString(".NET MAUI", 50, 50, HorizontalAlignment.Left);
            }
            catch (Exception)
            {
                // A drawing failure is silently dropped.
                return;
            }
        }
    }
}
