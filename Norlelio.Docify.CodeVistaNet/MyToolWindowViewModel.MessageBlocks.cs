/*
 * Builds the WPF pieces of the chat transcript: a user message card, two forms of assistant
 * header, the toolbar above a code block, and rows of cross-check and rating buttons. User card
 * colours come from the current Visual Studio theme through VSColorTheme and are converted from
 * System.Drawing to WPF colours. The message builder appends into a paragraph passed by the
 * caller, and the header and toolbar builders return a BlockUIContainer for the caller to place.
 * The two row builders add paragraphs to Document themselves while holding _itemsLockDoc. Buttons
 * carry identifiers in Name, Tag and DataContext so that click handlers can tell which action and
 * which response row fired, and GetEventType reads the Name back.
 */
using Norlelio.Docify.CodeVistaNet.EventBroker.ChatEventListen;
using Norlelio.Docify.Infastructure.LocalStorage;
using Norlelio.Docify.Infastructure.RequestMaker;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using Newtonsoft.Json;
using NLog;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using UserControl = System.Windows.Controls.UserControl;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using Button = System.Windows.Controls.Button;
using Orientation = System.Windows.Controls.Orientation;
using Newtonsoft.Json.Serialization;
using Microsoft.VisualStudio.Text;


namespace Norlelio.Docify.CodeVistaNet
{
    public partial class MyToolWindowViewModel : ObservableObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Appends one user message card, an InlineUIContainer wrapping a Border, to
        /// currentParagraph. The paragraph is only added to and is never reassigned here. Every
        /// step runs inside the try, and the Add is the last step, so an exception anywhere goes to
        /// ExceptionHandler and leaves the paragraph without a partial card.
        /// </summary>
        private void UserSendMessage(string userName, string message, DateTime createdAt, ref Paragraph currentParagraph)
        {
            try
            {
                // Message content
                System.Drawing.Color backgroundColor = VSColorTheme.GetThemedColor(EnvironmentColors.AccentPaleBrushKey);
                // VSColorTheme returns a System.Drawing.Color, but WPF brushes need a
                // System.Windows.Media.Color, so the alpha, red, green and blue channels are
                // copied one by one.
                Color mediaBackgroundColor = Color.FromArgb(backgroundColor.A, backgroundColor.R, backgroundColor.G, backgroundColor.B);

                // The caption text colour is read from the same theme, so the card's text follows
                // light and dark themes along with its pale accent background.
                System.Drawing.Color foregroundColor = VSColorTheme.GetThemedColor(EnvironmentColors.SystemCaptionTextBrushKey);
                Color mediaForegroundColor = Color.FromArgb(foregroundColor.A, foregroundColor.R, foregroundColor.G, foregroundColor.B);
                SolidColorBrush mediaForegroundColorBrush = new(mediaForegroundColor);

                // This brush becomes the card background, set on the Border below.
                SolidColorBrush userBrush = new(mediaBackgroundColor);

                // The background of the user answer
                var messageBorder = new Border
                {
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(0, 0, 0, 10),
                    Background = userBrush,
                    Name = "BackgroundMessage" + DateTime.Now.Ticks,
                };
                // A Style keyed by the Label type in the border's resources is an implicit style.
                // The avatar initial, the user name and the timestamp labels inside the card all
                // take the themed foreground without setting it on each label.
                Style style = new Style(typeof(Label));
                style.Setters.Add(new Setter(Label.ForegroundProperty, mediaForegroundColorBrush));
                messageBorder.Resources.Add(typeof(Label), style);

                // user answer content
                var stackPanel = new StackPanel();
                // The bottom margin is zero because the border already adds 10 of bottom padding.
                stackPanel.Margin = new Thickness(10, 10, 10, 0);
                stackPanel.Orientation = Orientation.Vertical;

                #region Header answer
                // The WrapPanel puts the avatar and the name/time column side by side, and wraps
                // the column below the avatar if the card is too narrow.
                var wrapPanel = new WrapPanel();
                // A 40 by 40 Border with corner radius 20, which is half its size, draws a grey
                // circle that holds the user's initial.
                var userImage = new Border
                {
                    Width = 40,
                    Height = 40,
                    Margin = new Thickness(0, 0, 0, 0),
                    Background = new SolidColorBrush(System.Windows.Media.Colors.Gray),
                    CornerRadius = new CornerRadius(20)
                };

                // The initial is the first character of userName, upper-cased, so "alice" shows
                // "A". A null userName leaves the label empty. An empty string makes First()
                // throw, and the catch then drops the whole card.
                userImage.Child = new Label
                {
                    Content = userName?.First().ToString().ToUpper(),
                    FontSize = 20,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                };

                wrapPanel.Children.Add(userImage);

                var stackPanelUserName = new StackPanel();
                stackPanelUserName.Orientation = Orientation.Vertical;
                // The full user name sits above the timestamp in a vertical column to the right of
                // the avatar.
                var userNameLabel = new Label { Content = userName };
                // The DateTime is handed to the label as content, not as text, so WPF turns it
                // into display text itself.
                var createAtLabel = new Label { Content = createdAt };

                stackPanelUserName.Children.Add(userNameLabel);
                stackPanelUserName.Children.Add(createAtLabel);

                wrapPanel.Children.Add(stackPanelUserName);
                #endregion

                // With its border and background removed, a read-only TextBox looks like plain
                // wrapped text but still lets the user select and copy the message.
                var messageTextBlock = new TextBox()
                {
                    Text = message,
                    IsReadOnly = true,
                    Padding = new Thickness(0, 10, 0, 0),
                    BorderThickness = new Thickness(0),
                    Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent),
                    TextWrapping = TextWrapping.Wrap
                };

                // This style is placed in the stack panel's resources, not the border's, so it
                // reaches the message TextBox.
                Style messageStyle = new Style(typeof(TextBox));
                // Label.ForegroundProperty is the same dependency property a TextBox uses for its
                // foreground, so this setter colours the message text.
                messageStyle.Setters.Add(new Setter(Label.ForegroundProperty, mediaForegroundColorBrush));
                stackPanel.Resources.Add(typeof(TextBox), messageStyle);

                // The header row goes in first and the message text second, which puts the text
                // under the avatar and name.
                stackPanel.Children.Add(wrapPanel);
                stackPanel.Children.Add(messageTextBlock);


                messageBorder.Child = stackPanel;

                // Adding a UIElement to Inlines wraps it in an InlineUIContainer, so the card
                // flows inside the caller's paragraph.
                currentParagraph.Inlines.Add(messageBorder);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Returns a detached block with the assistant avatar, the name "CodeVista" and the
        /// createdAt label. The caller must insert it into a document. A null createdAt leaves the
        /// time label empty.
        /// </summary>
        private BlockUIContainer ResponseMessageHeader(DateTime? createdAt)
        {
            var container = new BlockUIContainer();

            // The background of the AI answer
            var headerBorder = new Border();

            var stackPanel = new StackPanel();
            // The 20 of top margin separates this header from whatever block comes before it.
            stackPanel.Margin = new Thickness(10, 20, 10, 0);
            stackPanel.Orientation = Orientation.Vertical;

            var wrapPanel = new WrapPanel();

            // An implicit Ellipse style in the wrap panel's resources sizes the avatar to 40 by 40
            // with 5 of space on its right. The ellipse itself sets neither size nor margin.
            Style styleEllipse = new Style(typeof(Ellipse));
            styleEllipse.Setters.Add(new Setter(Ellipse.MarginProperty, new Thickness(0, 0, 5, 0)));
            styleEllipse.Setters.Add(new Setter(Ellipse.HeightProperty, 40.0));
            styleEllipse.Setters.Add(new Setter(Ellipse.WidthProperty, 40.0));
            wrapPanel.Resources.Add(typeof(Ellipse), styleEllipse);

            var avatar = new Ellipse();
            // The pack URI loads ic_avatar.png as a resource compiled into this assembly, and the
            // ImageBrush paints it into the circular ellipse.
            avatar.Fill = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/ic_avatar.png")));

            var stackpanelAI = new StackPanel();
            stackpanelAI.Orientation = Orientation.Vertical;

            var generateLabel = new Label { Content = "CodeVista" };
            var createAt = new Label { Content = createdAt };

            stackpanelAI.Children.Add(generateLabel);
            stackpanelAI.Children.Add(createAt);

            wrapPanel.Children.Add(avatar);
            wrapPanel.Children.Add(stackpanelAI);

            stackPanel.Children.Add(wrapPanel);

            headerBorder.Child = stackPanel;
            container.Child = headerBorder;

            return container;
        }

        /// <summary>
        /// Same avatar and name as ResponseMessageHeader, but with no timestamp, a bold name, no
        /// top margin and zero border padding.
        /// </summary>
        private BlockUIContainer ResponseMessageHeaderQuota()
        {
            var container = new BlockUIContainer();

            // The background of the AI answer
            var headerBorder = new Border
            {
                Padding = new Thickness(0)
            };

            var stackPanel = new StackPanel();
            // The top margin is 0 here, where ResponseMessageHeader uses 20.
            stackPanel.Margin = new Thickness(10, 0, 10, 0);
            stackPanel.Orientation = Orientation.Vertical;

            var wrapPanel = new WrapPanel();

            Style styleEllipse = new Style(typeof(Ellipse));
            styleEllipse.Setters.Add(new Setter(Ellipse.MarginProperty, new Thickness(0, 0, 5, 0)));
            styleEllipse.Setters.Add(new Setter(Ellipse.HeightProperty, 40.0));
            styleEllipse.Setters.Add(new Setter(Ellipse.WidthProperty, 40.0));
            wrapPanel.Resources.Add(typeof(Ellipse), styleEllipse);

            var avatar = new Ellipse();
            avatar.Fill = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/ic_avatar.png")));

            var stackpanelAI = new StackPanel();
            stackpanelAI.Orientation = Orientation.Vertical;

            var generateLabel = new Label { Content = "CodeVista", FontWeight = FontWeights.Bold };
            // With no time label under it, the 10 of top margin moves the lone name down beside
            // the 40-high avatar.
            generateLabel.Margin = new Thickness(0, 10, 0, 0);

            stackpanelAI.Children.Add(generateLabel);

            wrapPanel.Children.Add(avatar);
            wrapPanel.Children.Add(stackpanelAI);

            stackPanel.Children.Add(wrapPanel);

            headerBorder.Child = stackPanel;
            container.Child = headerBorder;
            return container;
        }

        /// <summary>
        /// Builds the dark toolbar strip placed above a code block: a language caption on the left
        /// and copy, replace and insert buttons on the right. The new container is also stored in
        /// the blockUIContainer field, so each call replaces what that field pointed to. An empty
        /// language leaves the caption blank.
        /// </summary>
        private BlockUIContainer BlockCodeHeader(string language = "")
        {
            blockUIContainer = new BlockUIContainer();
            // Both the container and the caption are given fixed Name values: "BlockCode" here and
            // "BlockCodeHeader" on the caption.
            blockUIContainer.Name = "BlockCode";

            // The negative margins push the black strip 1 past each side, 10 above and 15 below
            // its container.
            var navigationPanel = new StackPanel
            {
                Background = new SolidColorBrush(Colors.Black),
                Margin = new Thickness(-1, -10, -1, -15)
            };

            var panel = new DockPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
            };

            // This custom template replaces the default button chrome with a Border whose
            // Background is template-bound to the button's Background, with a centred
            // ContentPresenter inside. The default hover and press highlight therefore never
            // appears.
            var buttonTemplate = new ControlTemplate(typeof(Button));
            var buttonFactoryBorder = new FrameworkElementFactory(typeof(Border));
            buttonFactoryBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Button.BackgroundProperty));

            var buttonFactoryPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
            buttonFactoryPresenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            buttonFactoryPresenter.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            buttonFactoryBorder.AppendChild(buttonFactoryPresenter);
            buttonTemplate.VisualTree = buttonFactoryBorder;

            var trigger = new Trigger
            {
                Property = Button.IsMouseOverProperty,
                Value = true
            };

            // On hover the trigger sets the same Transparent background the style already uses, so
            // the button looks the same whether the pointer is over it or not.
            trigger.Setters.Add(new Setter(Button.BackgroundProperty, System.Windows.Media.Brushes.Transparent));

            // Set a style for the Button
            var buttonStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter(Button.BorderThicknessProperty, new Thickness(0)),
                    new Setter(Button.WidthProperty, (double)20),
                    new Setter(Button.HeightProperty, (double)20),
                    new Setter(Button.BackgroundProperty, System.Windows.Media.Brushes.Transparent),
                    new Setter(Button.CursorProperty, System.Windows.Input.Cursors.Hand),
                    new Setter(Button.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right),
                    new Setter(Button.TemplateProperty, buttonTemplate)
                },
                Triggers =
                {
                    trigger
                }
            };

            // Set a style for the TextBlock
            var textBlockStyle = new Style(typeof(TextBlock))
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, System.Windows.Media.Brushes.White),
                    new Setter(TextBlock.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center),
                    new Setter(TextBlock.MarginProperty, new Thickness(0, 0, 0, 0)),
                    new Setter(TextBlock.FontWeightProperty, FontWeights.Bold)
                }
            };

            // Set a style for the Img
            var imgStyle = new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter(Image.WidthProperty, (double)16),
                    new Setter(Image.HeightProperty, (double)16)
                }
            };

            // Every Border in the panel is a 20 by 20 wrapper docked right. Docked-right children
            // are placed from right to left in the order they are added, so copy ends up
            // rightmost, then replace, then insert.
            var borderStyle = new Style(typeof(Border))
            {
                Setters =
                {
                    new Setter(Border.WidthProperty, (double)20),
                    new Setter(Border.HeightProperty, (double)20),
                    new Setter(Border.MarginProperty, new Thickness(6)),
                    new Setter(Border.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right),
                    new Setter(DockPanel.DockProperty, Dock.Right)
                }
            };

            // Assigning a new ResourceDictionary sets the implicit styles for every Button,
            // TextBlock, Border and Image inside the panel at once. navigationPanel is outside the
            // panel, so these styles do not reach it.
            panel.Resources = new ResourceDictionary
            {
                { typeof(Button), buttonStyle },
                { typeof(TextBlock), textBlockStyle },
                { typeof(Border), borderStyle },
                { typeof(Image), imgStyle }
            };

            // The caption has no Dock value and so takes DockPanel's default of Left. Since it is
            // added first, it sits at the left edge.
            var languageLabel = new TextBlock
            {
                Margin = new Thickness(10, 0, 0, 0),
                Name = "BlockCodeHeader"
            };
            languageLabel.Text = language;

            panel.Children.Add(languageLabel);

            // copy
            var borderCopy = new Border();
            var copyButton = new Button()
            {
                ToolTip = "Copy to clipboard"
            };

            var copyImage = new Image();
            copyImage.Source = new BitmapImage(new Uri("pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/ic_copy.png"));
            copyButton.Content = copyImage;
            // The copy, replace and insert buttons carry no Tag, DataContext or Name. Each differs
            // from the others only in the Click handler wired to it.
            copyButton.Click += BtnCopyCode_Click;

            borderCopy.Child = copyButton;

            // replace
            var borderReplace = new Border();
            var replaceButton = new Button()
            {
                ToolTip = "Replace selected code"

            };

            var replaceImage = new Image();
            replaceImage.Source = new BitmapImage(new Uri("pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/ic_replace.png"));
            replaceButton.Content = replaceImage;
            replaceButton.Click += BtnReplaceCode_Click;

            borderReplace.Child = replaceButton;

            // insert
            var borderInsert = new Border();
            var insertButton = new Button()
            {
                ToolTip = "Insert code at cursor"
            };

            var insertImage = new Image();
            insertImage.Source = new BitmapImage(new Uri("pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/ic_insert.png"));
            insertButton.Content = insertImage;
            insertButton.Click += BtnInsertCode_Click;

            borderInsert.Child = insertButton;

            panel.Children.Add(borderCopy);
            panel.Children.Add(borderReplace);
            panel.Children.Add(borderInsert);
            navigationPanel.Children.Add(panel);

            blockUIContainer.Child = navigationPanel;

            return blockUIContainer;
        }
        /// <summary>
        /// Appends one button row, with cross-check, helpful and unhelpful buttons, for each entry
        /// in ContentResponses[ContentId]. Each row goes into its own "RatingAIResponse" paragraph
        /// at the end of Document. When there are no entries, nothing is added.
        /// </summary>
        private void ChatRatingResponse()
        {
            System.Drawing.Color backgroundColor = VSColorTheme.GetThemedColor(EnvironmentColors.AccentPaleBrushKey);
            Color mediaBackgroundColor = Color.FromArgb(backgroundColor.A, backgroundColor.R, backgroundColor.G, backgroundColor.B);

            SolidColorBrush userBrush = new(mediaBackgroundColor);

            // rating
            // This is the same transparent, chromeless button template as the code toolbar, here
            // aligned left.
            var buttonTemplate = new ControlTemplate(typeof(Button));
            var buttonFactoryBorder = new FrameworkElementFactory(typeof(Border));
            // The template Border draws whatever Background the button has, which the style below
            // keeps Transparent.
            buttonFactoryBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Button.BackgroundProperty));

            var buttonFactoryPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
            buttonFactoryPresenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            buttonFactoryPresenter.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            buttonFactoryBorder.AppendChild(buttonFactoryPresenter);
            buttonTemplate.VisualTree = buttonFactoryBorder;

            var trigger = new Trigger
            {
                Property = Button.IsMouseOverProperty,
                Value = true
            };
            trigger.Setters.Add(new Setter(Button.BackgroundProperty, System.Windows.Media.Brushes.Transparent));
            // Set a style for the Button
            var buttonStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter(Button.BorderThicknessProperty, new Thickness(0)),
                    new Setter(Button.WidthProperty, (double)20),
                    new Setter(Button.HeightProperty, (double)20),
                    new Setter(Button.BackgroundProperty, System.Windows.Media.Brushes.Transparent),
                    new Setter(Button.CursorProperty, System.Windows.Input.Cursors.Hand),
                    new Setter(Button.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Left),
                    new Setter(Button.TemplateProperty, buttonTemplate)
                },
                Triggers =
                {
                    trigger
                }
            };

            // Set a style for the Border
            var borderStyle = new Style(typeof(Border))
            {
                Setters =
                {
                    new Setter(Border.WidthProperty, (double)20),
                    new Setter(Border.HeightProperty, (double)20),
                    new Setter(Border.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Left),
                    new Setter(DockPanel.DockProperty, Dock.Left)
                }
            };

            // Set a style for the Img
            var imgStyle = new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter(FrameworkElement.WidthProperty, (double)24),
                    new Setter(FrameworkElement.HeightProperty, (double)24)
                }
            };

            // Style objects can be shared by many elements, so the three styles are built once
            // outside the loop and reused by every row.
            for (var i = 0; i < ContentResponses[ContentId].Count; i++)
            {
                // Each row gets its own panel and border: a WPF element can have only one parent.
                var ratingPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 0, 0, 10),
                };

                // Borders and buttons in this row are sized 20 by 20 and docked left by these
                // implicit styles, and images are given 24 by 24.
                ratingPanel.Resources = new ResourceDictionary
                {
                    { typeof(Border), borderStyle },
                    { typeof(Button), buttonStyle },
                    { typeof(Image), imgStyle }
                };

                var borderCrossCheck = new Border()
                {
                    Margin = new Thickness(0, 0, 10, 0),
                };

                // Tag holds the response index i and DataContext holds ContentId, so the handler
                // can tell which response of which conversation to cross-check. For example, the
                // third row carries Tag 2. The Name holds the enum text that GetEventType looks
                // for.
                var crossCheckButton = new Button()
                {
                    ToolTip = "Cross-check answer with web search",
                    Tag = i,
                    DataContext = ContentId,
                    Name = ChatEventType.CLICK_CROSS_CHECK.ToString()
                };

                var crossCheckImage = new Image();
                crossCheckImage.Source = new BitmapImage(new Uri("pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/ic_cross_check.png"));
                crossCheckButton.Content = crossCheckImage;
                crossCheckButton.Click += BtnCrossCheckResponse_Click;

                borderCrossCheck.Child = crossCheckButton;

                ratingPanel.Children.Add(borderCrossCheck);

                var borderHelpful = new Border()
                {
                    Margin = new Thickness(0, 0, 10, 0),
                };
                // The helpful and unhelpful buttons share BtnRatingResponse_Click and differ only
                // in Name. Unlike the cross-check button, they carry no Tag or DataContext.
                var helpfulButton = new Button()
                {
                    ToolTip = "Helpful",
                    Name = "RATING_HELPFUL",
                };

                var helpfulImage = new Image();
                helpfulImage.Source = new BitmapImage(new Uri("pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/ic_like.png"));
                helpfulButton.Content = helpfulImage;
                helpfulButton.Click += BtnRatingResponse_Click;

                borderHelpful.Child = helpfulButton;

                var borderUnHelpful = new Border();
                var unHelpfulButton = new Button()
                {
                    ToolTip = "Unhelpful",
                    Name = "RATING_UNHELPFUL",
                };


                var unHelpfulImage = new Image();
                unHelpfulImage.Source = new BitmapImage(new Uri("pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/ic_dislike.png"));
                unHelpfulButton.Content = unHelpfulImage;
                unHelpfulButton.Click += BtnRatingResponse_Click;

                borderUnHelpful.Child = unHelpfulButton;

                // The cross-check button was added first, so the row reads cross-check, helpful,
                // unhelpful from left to right.
                ratingPanel.Children.Add(borderHelpful);
                ratingPanel.Children.Add(borderUnHelpful);

                // Document changes are made while holding _itemsLockDoc, so they are serialised
                // with any other code that locks the same object. The _paragraph field is
                // overwritten on each pass, and after the loop it refers to the last row added.
                lock (_itemsLockDoc)
                {
                    _paragraph = new Paragraph()
                    {
                        Name = "RatingAIResponse",
                    };
                    _paragraph.Inlines.Add(ratingPanel);
                    // Blocks.Add appends at the end of the document, so the rows appear in index
                    // order after everything already there.
                    Document.Blocks.Add(_paragraph);
                }
            }
        }

        /// <summary>
        /// Builds a cross-check button row for each entry in ContentResponses[ContentId]. Unlike
        /// ChatRatingResponse, it inserts the rows right after lastBlock, not at the end. lastBlock
        /// must already be in Document.Blocks, because InsertAfter needs its reference block to
        /// belong to that collection.
        /// </summary>
        private void CrossCheckHistoryResponse()
        {
            for (var i = 0; i < ContentResponses[ContentId].Count; i++)
            {
                // Each row gets its own panel and border: a WPF element can have only one parent.
                var ratingPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                };
                var borderCrossCheck = new Border()
                {
                    Margin = new Thickness(0)
                };

                // Appearance is set directly on the button instead of through implicit styles. The
                // left margin of -25 shifts the button 25 to the left of where its border would
                // place it.
                var crossCheckButton = new Button()
                {
                    Tag = i,
                    DataContext = ContentId,
                    Background = System.Windows.Media.Brushes.Transparent,
                    BorderBrush = System.Windows.Media.Brushes.Transparent,
                    Padding = new Thickness(0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Margin = new Thickness(-25, 0, 0, 0),
                    Name = ChatEventType.CLICK_CROSS_CHECK.ToString()
                };

                // CreateIconImage also gives the image a hand cursor, which matches the hand
                // cursor that the styled toolbar buttons get from their style.
                crossCheckButton.Content = CreateIconImage("ic_cross_check.png");
                crossCheckButton.Click += BtnCrossCheckResponse_Click;

                borderCrossCheck.Child = crossCheckButton;
                ratingPanel.Children.Add(borderCrossCheck);

                lock (_itemsLockDoc)
                {
                    Paragraph ratingParagraph = new Paragraph()
                    {
                        Name = "RatingAIResponse",
                    };
                    ratingParagraph.Inlines.Add(ratingPanel);

                    // Each row goes after the previous one and then becomes the new anchor. If
                    // lastBlock is B and there are two responses, the order is B, row 0, row 1,
                    // and lastBlock ends as row 1. Content that followed B stays below the new
                    // rows.
                    Document.Blocks.InsertAfter(lastBlock, ratingParagraph);
                    lastBlock = ratingParagraph;
                }
            }
        }

        /// <summary>
        /// Adds the file name to the icons folder of this assembly's pack URI. For example,
        /// "ic_cross_check.png" loads Resources/icons/ic_cross_check.png from the component. The
        /// hand cursor is set on the image itself.
        /// </summary>
        private Image CreateIconImage(string iconPath)
        {
            return new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/" + iconPath)),
                Cursor = System.Windows.Input.Cursors.Hand
            };
        }

        /// <summary>
        /// Maps a click sender to an event name. It returns the CLICK_CROSS_CHECK text only for a
        /// Button whose Name equals that text. Every other sender gives null, including a button
        /// named RATING_HELPFUL and any sender that is not a Button.
        /// </summary>
        private string GetEventType(object sender)
        {
            if (sender is Button button)
            {
                if (button.Name == ChatEventType.CLICK_CROSS_CHECK.ToString())
                {
                    return ChatEventType.CLICK_CROSS_CHECK.ToString();
                }
            }

            return null;
        }
    }
}
