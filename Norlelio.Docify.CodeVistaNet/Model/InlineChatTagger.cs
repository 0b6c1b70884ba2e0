/*
 * Supplies one editor adornment, an inline chat panel, placed on the line at the caret when it is
 * shown. ShowInlineChat and HiddenInlineChat switch a visibility flag, and GetTags reads it each
 * time the editor asks for tags. On the first GetTags call after showing, the anchor point is
 * taken and then tracked through edits. The panel window lives in the view's property bag, and its
 * focus and mouse events drive IsInlineChatFocused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using NLog;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    public class InlineChatTagger : ITagger<IntraTextAdornmentTag>
    {
        /// <summary>
        /// Raised over the whole current snapshot so the editor asks GetTags again and redraws the
        /// panel.
        /// </summary>
        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        private readonly IWpfTextView _textView;
        public IWpfTextView TextView => _textView;

        /// <summary>
        /// Gates GetTags: while false, no tag is produced and no panel is shown.
        /// </summary>
        private bool _isInlineChatVisibility = false;
        public bool IsInlineChatVisibility
        {
            get => _isInlineChatVisibility;
            set
            {
                _isInlineChatVisibility = value;
                OnPropertyChanged(nameof(IsInlineChatVisibility));
            }
        }

        private NLog.Logger _logger;

        //workaround for sentnivity when left and right arrow 
        private SnapshotPoint? _inlineChatPosition = null;

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public InlineChatTagger(IWpfTextView textView)
        {
            _textView = textView;
            _logger = LogManager.GetCurrentClassLogger();
        }

        private bool _isInlineChatFocused;
        public bool IsInlineChatFocused
        {
            get => _isInlineChatFocused;
            set
            {
                _isInlineChatFocused = value;
                OnPropertyChanged(nameof(IsInlineChatFocused));
            }
        }

        public IEnumerable<ITagSpan<IntraTextAdornmentTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (!_isInlineChatVisibility)
                yield break;

            // The anchor is the end of the caret line, taken only on the first call after showing,
            // so later caret moves do not move the panel. The line break inserted there pushes it
            // onto the new empty line, so the panel takes that line and hides no code.
            if (!_inlineChatPosition.HasValue)
                _inlineChatPosition = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(_textView.Caret.Position.BufferPosition).End;

            // Each edit makes a new snapshot, so the stored point is moved forward to the current
            // one before lines are looked up.
            if (_inlineChatPosition.Value.Snapshot != _textView.TextSnapshot)
                _inlineChatPosition = _inlineChatPosition.Value.TranslateTo(_textView.TextSnapshot,
                    PointTrackingMode.Positive);

            if (_textView.TextViewLines == null)
                yield break;

            var containingLine = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(_inlineChatPosition.Value);
            if (containingLine == null)
                yield break;

            // Keyed by the InlineChatWindow type, so one window per view is reused across calls
            // until HiddenInlineChat removes it.
            var chatAdornment = _textView.Properties.GetOrCreateSingletonProperty(() => new InlineChatWindow(_textView));
            chatAdornment.UpdateLayout();
            // Measuring with unlimited space leaves the panel's natural height in DesiredSize,
            // which sets the adornment height.
            chatAdornment.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            double height = 0;
            // Fallback width used if reading the viewport width fails below.
            double width = 300;

            try
            {
                height = chatAdornment.DesiredSize.Height;
                width = _textView.ViewportWidth;
                chatAdornment.Width = width;

                // Removed before being added, so each handler is attached once however often the
                // tags are asked for.
                chatAdornment.GotFocus -= OnInlineChatGotFocus;
                chatAdornment.GotFocus += OnInlineChatGotFocus;
                chatAdornment.LostFocus -= OnInlineChatLostFocus;
                chatAdornment.LostFocus += OnInlineChatLostFocus;
                chatAdornment.MouseDown -= OnInlineChatMouseDown;
                chatAdornment.MouseDown += OnInlineChatMouseDown;

                // Keeps the panel as wide as the viewport when the view is resized.
                _textView.ViewportWidthChanged -= OnViewportWidthChanged;
                _textView.ViewportWidthChanged += OnViewportWidthChanged;
            }
            catch (Exception ex)
            {
                // On failure the panel gets zero height, so it takes no vertical space; for
                // example, a failure before the viewport width is read leaves the width at 300.
                _logger.Error(ex);
                height = 0;
                chatAdornment.Width = width;
            }

            // The line's baseline and the measured panel height size the adornment, with no extra
            // space above or below.
            var adornment = new IntraTextAdornmentTag(chatAdornment, null, 0.0,
                containingLine.Baseline, height, 
                0.0, PositionAffinity.Successor);

            // The tag covers the whole view line holding the anchor, and the panel is drawn in its
            // place.
            yield return new TagSpan<IntraTextAdornmentTag>(new SnapshotSpan(containingLine.Start, containingLine.End), 
                adornment);

            _isInlineChatVisibility = true;
        }

        private void OnInlineChatGotFocus(object sender, RoutedEventArgs e) => IsInlineChatFocused = true;

        private void OnInlineChatLostFocus(object sender, RoutedEventArgs e) => IsInlineChatFocused = false;

        /// <summary>
        /// Marking the event handled stops the click from bubbling up to the text view, so the
        /// panel keeps focus.
        /// </summary>
        private void OnInlineChatMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsInlineChatFocused = true;
            e.Handled = true;
        }

        /// <summary>
        /// Sizes the window currently in the property bag, so a hidden window is not kept alive.
        /// </summary>
        private void OnViewportWidthChanged(object sender, EventArgs e)
        {
            if (_textView.Properties.TryGetProperty(typeof(InlineChatWindow), out InlineChatWindow chatAdornment))
                chatAdornment.Width = _textView.ViewportWidth;
        }

        /// <summary>
        /// Only sets the flag; the panel appears once TagsChanged is raised, for example through
        /// OnTagsChanged.
        /// </summary>
        public void ShowInlineChat()
        {
            _isInlineChatVisibility = true;
        }

        public void HiddenInlineChat()
        {
            _isInlineChatVisibility = false;
            // Clearing the anchor makes the next show take a fresh position from the caret.
            _inlineChatPosition = null;

            var snapshot = _textView.TextSnapshot;

            // Drops the window, so the next show builds a new one.
            _textView.Properties.RemoveProperty(typeof(InlineChatWindow));

            // GetTags now yields nothing, so this refresh makes the editor remove the panel.
            TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(new SnapshotSpan(snapshot, 0, snapshot.Length)));
        }

        /// <summary>
        /// Refreshes the whole current snapshot.
        /// </summary>
        public virtual void OnTagsChanged(SnapshotSpan span)
        {
            var snapshot = _textView.TextSnapshot;
            TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(new SnapshotSpan(snapshot, 0, snapshot.Length)));
        }
    }
}
