/*
 * Lays out the items of a virtualizing repeater side by side as equal-width columns separated by
 * ColumnSpacing. MeasureOverride splits the available width among the items, measures each item at
 * that width and gives every slot the tallest measured height. It stores one rectangle per item in
 * per-context state. ArrangeOverride then places item i into rectangle i, so it depends on a prior
 * measure pass.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;

namespace SnapdragonControl;

/// <summary>
/// Per-context storage that carries the rectangles computed in MeasureOverride over to
/// ArrangeOverride.
/// </summary>
internal class UniformLayoutState
{
    public List<Rect> LayoutRects = new();

    public UniformLayoutState()
    {
    }
}

public sealed class UniformGridAutoSizingLayout : VirtualizingLayout
{
    public double ColumnSpacing { get; set; } = 0; // Horizontal spacing between items, can be set by the user

    protected override void InitializeForContextCore(VirtualizingLayoutContext context)
    {
        base.InitializeForContextCore(context);
        // An existing state object is kept, so a context already set up is not reset.
        var state = context.LayoutState as UniformLayoutState;
        if (state == null)
        {
            context.LayoutState = new UniformLayoutState();
        }
    }

    protected override void UninitializeForContextCore(VirtualizingLayoutContext context)
    {
        base.UninitializeForContextCore(context);
        context.LayoutState = null;
    }

    protected override Size MeasureOverride(VirtualizingLayoutContext context, Size availableSize)
    {
        if (context.ItemCount == 0) return new Size(0, 0);

        var state = context.LayoutState as UniformLayoutState;
        // Cleared on each pass so rectangles from an earlier item count are not arranged again.
        state.LayoutRects.Clear();

        // Example: width 300, 3 items and spacing 15 give (300 - 30) / 3 = 90 per column.
        double colWidth = (availableSize.Width - (context.ItemCount - 1) * ColumnSpacing) / context.ItemCount;
        // If the spacing uses up the whole width, each item gets the full available width instead.
        colWidth = colWidth > 0 ? colWidth : availableSize.Width;
        double maxHeight = 0;

        for (int i = 0; i < context.ItemCount; i++)
        {
            var container = context.GetOrCreateElementAt(i);
            container.Measure(new Size(colWidth, availableSize.Height));
            maxHeight = Math.Max(maxHeight, container.DesiredSize.Height);
        }

        // Create layout rectangles based on fixed column width and dynamic row height
        if (colWidth > 0)
        {
            for (int i = 0; i < context.ItemCount; i++)
            {
                int row = i / context.ItemCount;
                // In the example, item 2 starts at 2 * (90 + 15) = 210.
                double xPos = (i % context.ItemCount) * (colWidth + ColumnSpacing);
                double yPos = row * maxHeight;
                state.LayoutRects.Add(new Rect(xPos, yPos, colWidth, maxHeight));
            }
        }
        return new Size(availableSize.Width, maxHeight);
    }

    protected override Size ArrangeOverride(VirtualizingLayoutContext context, Size finalSize)
    {
        var state = context.LayoutState as UniformLayoutState;
        int i = 0;
        foreach (var rect in state.LayoutRects)
        {
            // Index i matches the item whose rectangle was added at the same position during
            // measure.
            context.GetOrCreateElementAt(i).Arrange(rect);
            i = i + 1;
        }
        return finalSize;
    }
}
