/*
 * Holds the settings for one dialog button, and MessageButtons keeps an ordered list of them;
 * MessageBox places the buttons left to right in that list order.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace AltaBex.DialogWindow;

public class ButtonData
{
    public DialogResult Type;
  
    private string _content = string.Empty;

    public string Content 
    { 
        // A null or empty label falls back to the enum name of Type, e.g. Cancel.
        get => !string.IsNullOrEmpty(_content) 
            ? _content 
            : TypeDescriptor.GetConverter(typeof(DialogResult)).ConvertToString(Type);
        set => _content = value;
    }
    
    public string Image = string.Empty;
    
    public bool IsDefault = false;

    public ButtonData()
    {
    }

    public ButtonData(DialogResult type, string content)
    {
        Type = type;
        Content = content;
    }
}

public class MessageButtons
{
   public List<ButtonData> buttons = new List<ButtonData>();
}
