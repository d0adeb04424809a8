/*
 * Builds a modal message dialog whose buttons come from a MessageBoxButtons value. Each
 * constructor turns the button set into ButtonData and marks the requested default. AddButton then
 * creates the WPF buttons, lays them out in gridButtons and records each one in _buttons by result
 * type. Clicking a button stores its type in SelectedButton and closes the window. CreateAdapted
 * also strips a bracketed settings prefix from the text, splits off a header line, applies text
 * styling and wires the caller's actions onto buttons found through _buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AltaBex.Controls;
using AltaBex.Extensions;
using CommonClasses.ClassesExtension;

namespace AltaBex.DialogWindow;

public partial class MessageBox : Window
{
    /// <summary>
    /// Keeps the enum's default (None) until a button is clicked, so closing the window any other
    /// way leaves it at None.
    /// </summary>
    public DialogResult SelectedButton { get; private set; }

    /// <summary>
    /// Keyed by result type so AttachClickHandlers can find each button; Add throws on a duplicate
    /// type, and the button sets built here never contain one.
    /// </summary>
    private Dictionary<DialogResult, Button> _buttons = new Dictionary<DialogResult, Button>();

    public MessageBox()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Single-text form: the whole message goes to MessageText, and the icon stays collapsed unless
    /// the image overload below shows it.
    /// </summary>
    public MessageBox(string text, string title, MessageBoxButtons buttons, string[] buttonLabels, DialogResult? defaultButton = null) : this()
    {
        Title = title;
        MessageText.Text = text;
        MessageIcon.Visibility = Visibility.Collapsed;

        var buttonsSet = GetMessageButtons(buttons, buttonLabels, defaultButton);
        AddButton(buttonsSet);
    }

    /// <summary>
    /// If no button has the requested type, none is marked, and AddButton later falls back to the
    /// first button.
    /// </summary>
    private MessageButtons GetMessageButtons(MessageBoxButtons buttons, string[] buttonLabels, DialogResult? defaultButtonType)
    {
        MessageButtons result = GetMessageButtons(buttons, buttonLabels);

        if(defaultButtonType != null)
        {
            ButtonData? defaultButton = result.buttons
                .FirstOrDefault(x => x.Type == defaultButtonType);
            if (defaultButton != null)
                defaultButton.IsDefault = true;
        }
        return result;
    }

    /// <summary>
    /// Labels are read by position, so buttonLabels must follow the order used in each case. For
    /// example, YesNoCancel reads index 0 for Yes, 1 for No and 2 for Cancel. A MessageBoxButtons
    /// value with no case throws NotImplementedException.
    /// </summary>
    private MessageButtons GetMessageButtons(MessageBoxButtons buttons, string[] buttonLabels)
    {
        MessageButtons result = new MessageButtons();
        switch (buttons)
        {
            case MessageBoxButtons.OK:
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.OK, 
                    buttonLabels.GetValueOrDefault(0)));
                return result;
            case MessageBoxButtons.OKCancel:
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.OK,
                    buttonLabels.GetValueOrDefault(0)));
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.Cancel,
                    buttonLabels.GetValueOrDefault(1)));
                return result;
            case MessageBoxButtons.AbortRetryIgnore:
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.Abort,
                    buttonLabels.GetValueOrDefault(0)));
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.Retry,
                    buttonLabels.GetValueOrDefault(1)));
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.Ignore,
                    buttonLabels.GetValueOrDefault(2)));
                return result;
            case MessageBoxButtons.YesNoCancel:
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.Yes, 
                    buttonLabels.GetValueOrDefault(0)));
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.No,
                    buttonLabels.GetValueOrDefault(1)));
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.Cancel,
                    buttonLabels.GetValueOrDefault(2)));
                return result;
            case MessageBoxButtons.YesNo:
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.Yes, 
                    buttonLabels.GetValueOrDefault(0)));
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.No, 
                    buttonLabels.GetValueOrDefault(1)));
                return result;
            
            case MessageBoxButtons.RetryCancel:
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.Retry, 
                    buttonLabels.GetValueOrDefault(0)));
                result.buttons.Add(new ButtonData(System.Windows.Forms.DialogResult.Cancel, 
                    buttonLabels.GetValueOrDefault(1)));                
                return result;
                
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Runs after the chained constructor has built the buttons; a null image, or one with no
    /// Source, keeps the icon collapsed.
    /// </summary>
    public MessageBox(string text, string caption, MessageBoxButtons buttons, string[] buttonLabels, System.Windows.Controls.Image image, DialogResult? defaultButton = null) : this(text, caption, buttons, buttonLabels, defaultButton)
    {
        if(image?.Source == null)
        {
            MessageIcon.Visibility = Visibility.Collapsed;
        }
        else
        {
            MessageIcon.Source = image.Source;
            MessageIcon.Visibility = Visibility.Visible;
        }      
    }
    
    /// <summary>
    /// Header-and-body form: the header goes to MessageText, and the body is appended to
    /// MessageTextMain only when it is non-empty.
    /// </summary>
    public MessageBox(string header, string text, string title, MessageBoxButtons buttons, string[] buttonLabels, DialogResult? defaultButtonType) : this()
    {
        Title = title;
        MessageText.Text = header;
        if(!string.IsNullOrEmpty(text))
        {
            MessageTextMain.Inlines.Add(text);
        }

        MessageIcon.Visibility = Visibility.Collapsed;

        var buttonsSet = GetMessageButtons(buttons, buttonLabels, defaultButtonType);
        AddButton(buttonsSet);
    }

    public MessageBox(string header, string text,  string title, MessageBoxButtons buttons, string[] buttonLabels, System.Windows.Controls.Image image, DialogResult? defaultButton = null) : this(header, text,title,  buttons, buttonLabels, defaultButton)
    {
        if(image?.Source == null)
        {
            MessageIcon.Visibility = Visibility.Collapsed;
        }
        else
        {
            MessageIcon.Source = image.Source;
            MessageIcon.Visibility = Visibility.Visible;
        }
    }


    /// <summary>
    /// Builds 2n−1 columns for n buttons: star columns for the buttons, separated by 10-pixel
    /// spacers. For example, three buttons give star, 10, star, 10, star. It must run only once per
    /// window, because it appends columns and registers types in _buttons.
    /// </summary>
    private void AddButton(MessageButtons msgButtons)
    {
        bool isSelectedDef = false;

        int amountButtons = msgButtons.buttons.Count;
        bool isOnebutton = amountButtons == 1;
        int buttonNumber = 1;
        
        for (int i = 1; i <= amountButtons; i++)
        {
            ColumnDefinition col = new ColumnDefinition();
            col.Width = new GridLength(1, GridUnitType.Star);
            gridButtons.ColumnDefinitions.Add(col);

            if (!isOnebutton && i != amountButtons)
            {
                col = new ColumnDefinition();
                col.Width = new GridLength(10, GridUnitType.Pixel);
                gridButtons.ColumnDefinitions.Add(col);
            }
        }


        foreach (var buttonData in msgButtons.buttons)
        {
            var button = new Button();
            _buttons.Add(buttonData.Type, button);
            button.Content = buttonData.Content;

            button.Height = 48;

            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.HorizontalContentAlignment = HorizontalAlignment.Stretch;


            // Only the first ButtonData flagged IsDefault becomes the WPF default button and
            // receives focus.
            if (!isSelectedDef && buttonData.IsDefault)
            {
                isSelectedDef = true;
                button.IsDefault = buttonData.IsDefault;
                button.Focus();
            }

            // Setting DialogResult requires the window to have been shown with ShowDialog; the
            // caller reads SelectedButton to learn which button closed it.
            button.Click += (sender, e) =>
            {
                SelectedButton = buttonData.Type;
                this.DialogResult = true;
                Close();
            };

            // Button k (counting from 1) goes to column 2(k−1), skipping the spacer columns, so
            // the third button lands in column 4.
            var col = (buttonNumber - 1) * 2;
            Grid.SetColumnSpan(button, 1);
            Grid.SetColumn(button, col);
            Grid.SetRow(button, 0);
            gridButtons.Children.Add(button);
            buttonNumber++;
        }

        // When no default was marked, the first button added, which sits in column 0, becomes the
        // default and takes focus.
        if(!isSelectedDef && gridButtons.Children.Count > 0)
        {
            var button = gridButtons.Children[0] as Button;
            button.IsDefault = true;
            button.Focus();
        }
    }
    /// <summary>
    /// Options parsed from the bracketed prefix that CreateAdapted accepts.
    /// </summary>
    private class MessageBoxSettings
    {
        public bool ResetMainBlockOpacity { get; set; } = false;
    }

    /// <summary>
    /// The order of steps matters. The settings prefix must be removed before the newline split so
    /// it does not end up in the header. Handlers are attached after construction because the
    /// constructor fills _buttons. For example, "[resetMainBlockOpacity]Saved\nDetails" gives
    /// settings "resetMainBlockOpacity", header "Saved" and body "Details".
    /// </summary>
    public static MessageBox CreateAdapted(string text, string title, MessageBoxButtons buttons, string[] buttonLabels, System.Windows.Controls.Image image, DialogResult? defaultButton = null, Dictionary<DialogResult, Action> dialogActions = null)
    {
        string? settingsString;
        text = PullSettingsString(text, out settingsString);
        var messageBoxSettings = ParseMessageBoxSettings(settingsString);

        var dialog = CreateMessageBoxWithHeader(text, title, buttons, buttonLabels, image, defaultButton);

        ApplyStyling(dialog, messageBoxSettings);

        AttachClickHandlers(dialog, dialogActions);
        
        return dialog;
    }

    private static void ApplyStyling(MessageBox messageBox, MessageBoxSettings settings)
    {
        messageBox.MessageText.ApplyStyling();
        messageBox.MessageTextMain.ApplyStyling();

        // Runs after ApplyStyling, so full opacity is the last value set on the main block.
        if (settings.ResetMainBlockOpacity)
        {
            messageBox.MessageTextMain.Opacity = 1;
        }
    }
    
    private static MessageBox CreateMessageBoxWithHeader(string text, string title, MessageBoxButtons buttons, string[] buttonLabels, System.Windows.Controls.Image image, DialogResult? defaultButton)
    {
        MessageBox dialog;

        // Splits at the first newline only: "A\nB\nC" gives header "A" and body "B\nC", because
        // the remaining parts are joined again with newlines.
        if (text.Contains("\n"))
        {
            string[] parts = text.Split('\n');
            string header = parts[0];
            string messageText = string.Join("\n", parts.Skip(1));

            dialog = new MessageBox(header, messageText, title, buttons, buttonLabels, image, defaultButton);
        }
        else
        {
            dialog = new MessageBox(text, title, buttons, buttonLabels, image, defaultButton);
        }

        return dialog;
    }
    
    /// <summary>
    /// A leading '[' with no ']' leaves the text unchanged and returns null settings. The text
    /// after ']' is kept as it is, without trimming. text must not be null.
    /// </summary>
    private static string PullSettingsString(string text, out string? settingsString)
    {
        if (text.StartsWith("["))
        {
            int endIndex = text.IndexOf("]");
            if (endIndex != -1)
            {
                settingsString = text.Substring(1, endIndex - 1);
                text = text.Substring(endIndex + 1);
                return text;
            }
        }

        settingsString = null;
        return text;
    }
    
    /// <summary>
    /// Uses a substring test, so the flag is set whenever that word appears anywhere in the
    /// settings text. Any other content is ignored, and null or empty input gives all defaults.
    /// </summary>
    private static MessageBoxSettings ParseMessageBoxSettings(string? settingsString)
    {
        var settings = new MessageBoxSettings();

        if (!string.IsNullOrEmpty(settingsString))
        {
            settings.ResetMainBlockOpacity = settingsString.Contains("resetMainBlockOpacity");
        }

        return settings;
    }
    
    /// <summary>
    /// Keys with no matching button are ignored. Each action is added after the built-in click
    /// handler, so it runs once SelectedButton is set and Close has been called.
    /// </summary>
    public static void AttachClickHandlers(MessageBox messageBox, Dictionary<DialogResult, Action>? dialogActions)
    {
        if (dialogActions == null) return;

        foreach (var pair in dialogActions)
        {
            if (messageBox._buttons.TryGetValue(pair.Key, out var button))
            {
                button.Click += (sender, e) => pair.Value(); // Direct invocation of the action
            }
        }
    }
}
