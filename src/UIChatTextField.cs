using System;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// <para>The CrispTextField widget class is dedicated to give the necessary behaviors for the FreeChat.</para>
/// <para>To trigger the Freechat you need to set the FreeChatActive to true in the ChatManager class.</para>
/// <para>Please check the ChatManager class for more precisons.</para>
/// </summary>
[AddComponentMenu("UI/HUD/Windows/SubWindow/Chat/UIChatTextField")]
public class UIChatTextField : UITextField
{
    private int _underscoreOffset;
    
    /// <summary>
    /// Public Constructor of the UIChatTextField
    /// </summary>
    public UIChatTextField()
    {
    }

    /// <summary>
    /// The Start method, the default widget behaviour is disabled and the initial state of the widget is set.
    /// </summary>
    public override void Start()
    {
        base.Start();
        // The field starts disabled until a click inside it turns it on.
        _enabled = false;
        _needUpdate = true;
    }

    private void BlockPlayerInput(bool block)
    {
        if (GameFlow.Player != null)
        {
            var inputController = GameFlow.Player.GetComponent<InputController>();
            inputController.BlockInput(block,this);
        }
    }

    /// <summary>
    /// Change the raising of the textField with a CratedOnClickUp method.
    /// </summary>
    /// <param name="clickInside"></param>
    public void OnLeftClickUp(object clickInside)
    {
        // clickInside must be a boxed bool; any other type throws here.
        bool click = (bool)clickInside;

        _enabled = click;
        _needUpdate = true;
        // This tests the component's enabled flag, not _enabled, so input is blocked or released
        // whenever the component is active.
        if (enabled)
            BlockPlayerInput(click);
    }

    /// <summary>
    /// This OnTextChange method is called when somehow the text has been modified by the user.
    /// Special character like the carriage return is the WholeTextField its block to prevent the user from send just a white text.
    /// </summary>
    /// <param name="oldText"></param>
    protected override void OnTextChange(string oldText)
    {
        // A full-length text is reverted to the old text unless the last key was Enter, so Enter
        // still works at the limit.
        if (this.Text.Length == this.MaxTextLength && !this.Text.EndsWith("\n"))
        {
            this.Text = oldText;
            return;
        }

        bool validMessage = true;
        StringBuilder result = new StringBuilder();
        StringBuilder buffer = new StringBuilder();
        char[] carac = this.Text.ToCharArray();

        foreach (char character in carac)
        {
            char value = (char)character;
            value = Char.ToLower(value);

            // Characters above the offset are shifted down by it; with the default offset of 0,
            // every character is kept as is.
            if (value > _underscoreOffset)
            {
                value = (char)(value - _underscoreOffset);
            }

            // Letters, apostrophes and hyphens are collected into word runs; other characters end
            // the run and are copied through.
            if ((value >= 'A' && value <= 'Z')
                || (value >= 'a' && value <= 'z')
                || value == '\''
                || value == '-')
            {
                buffer.Append(value);
            }
            else
            {
                if (buffer.Length > 0)
                {
                    result.Append(buffer);
                    buffer.Length = 0;
                }
                // Carriage returns and newlines are dropped, so the text stays on one line.
                if (value != '\n' && value != '\r')
                {
                    result.Append(value);
                }
            }
        }

        if (buffer.Length > 0)
        {
            result.Append(buffer);
        }

        // A text ending in a newline is cleared, because Enter means the message was submitted.
        if (this.Text.EndsWith("\n") && validMessage)
        {
            this.Text = String.Empty;
        }
        else
        {
            this.Text = result.ToString();
        }

        if (validMessage)
        {
            this.Style.normal.textColor = Color.black;
        }
        else
        {
            this.Style.normal.textColor = Color.red;
        }
    }
}
