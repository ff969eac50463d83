/*
 * Reformats an EditText's text against a pattern after each edit. AfterTextChanged detaches the
 * watcher, runs ApplyMask and then reattaches it, because FormatCustom writes the field's text and
 * would otherwise re-enter itself. Only the Custom field type is reformatted; other types leave
 * the text as typed.
 */
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;
using System.Linq;

namespace TelleLio.AndroidNS.Listeners
{
  //Note TextWatchers must implement Noncopyable (especially in android services)
  public class MaskedTextFieldDelegate : Java.Lang.Object, ITextWatcher, INoCopySpan
  {
    EditText mTextField;

    string mCustomMask;
    public MaskedTextFieldTypes mFieldType;
    public string mCurrencyCode = "USD";

    string mCurrentString = "";
    string mRawString = "";

    int mMaxLength;
    double mMaxAmount;

    public bool IsMaskFilled = false;

    public MaskedTextFieldDelegate() { }

    /// <summary>
    /// Text already in the field is formatted at once. A null max length or max amount is stored as
    /// 0.
    /// </summary>
    public MaskedTextFieldDelegate(EditText pTextField, MaskedTextFieldTypes pType, string pCustomMask = "", int? pMaxLength = null, double? pMaxAmount = null)
    {
      mTextField = pTextField;
      mFieldType = pType;
      mCustomMask = pCustomMask;
      mMaxLength = pMaxLength != null ? pMaxLength.Value : 0;
      mMaxAmount = pMaxAmount != null ? pMaxAmount.Value : 0.0d;

      if (pTextField.Text != null)
      {
        mCurrentString = pTextField.Text;
        ApplyMask(pTextField, true);
      }
    }

    /// <summary>
    /// Only replaces the mask; the text is reformatted on the next edit, not here.
    /// </summary>
    public void ApplyCustomMask(string pCustomMask)
    {
      mCustomMask = pCustomMask;
    }

    public bool ApplyMask(EditText textField, bool pHasInitialInput = false)
    {
      string tempString;

      mCurrentString = textField.Text != null ? textField.Text : "";


      switch (mFieldType)
      {
        //Custom field formatting
        case MaskedTextFieldTypes.Custom:
          tempString = mCurrentString;
          if (!string.IsNullOrEmpty(tempString))
          {
            FormatCustom(tempString);
          }
          break;
        default:
          break;
      }

      return false;
    }

    /// <summary>
    /// In the mask, a digit accepts any typed digit and a letter accepts any typed letter. Any
    /// other mask character is a literal that is copied into the output. A typed character of the
    /// wrong class is dropped, so mask 000-000 turns 12a3 into 123 and 1234 into 123-4. Output
    /// stops when the input runs out, so 123 stays 123 with no trailing dash.
    /// </summary>
    void FormatCustom(string currString)
    {

      // IsMaskFilled stays false, and the field keeps its raw text, whenever the walk below
      // produces no output.
      IsMaskFilled = false;

      if (!string.IsNullOrEmpty(currString) && !string.IsNullOrEmpty(mCustomMask))
      {
        int prevText = mTextField.Text.Length;
        string newText = "";
        int index = mTextField.SelectionStart;

        int currTextIndex = 0;

        for (int i = 0; i < mCustomMask.Length; i++)
        {

          if (currString.Length > currTextIndex)
          {
            if (Char.IsDigit(mCustomMask[i]) && Char.IsDigit(currString[currTextIndex]))
            {
              newText += currString[currTextIndex];

              currTextIndex++;
            }
            else if (Char.IsLetter(mCustomMask[i]) && Char.IsLetter(currString[currTextIndex]))
            {
              newText += currString[currTextIndex];
              currTextIndex++;
            }
            else if (mCustomMask[i] == currString[currTextIndex])
            {
              newText += mCustomMask[i];
              currTextIndex++;
            }
            else if (Char.IsLetterOrDigit(mCustomMask[i]))
            {
              // Drops a typed character of the wrong class and retries this slot with the next one.
              currTextIndex++;
              i--;
            }
            else
            {
              newText += mCustomMask[i];
            }
          }
        }

        //Check if mask is filled
        if (!string.IsNullOrEmpty(newText))
        {
          IsMaskFilled = (newText.Count(x => Char.IsLetterOrDigit(x)) == mCustomMask.Count(x => Char.IsLetterOrDigit(x)));
          mCurrentString = newText;
          mTextField.Text = mCurrentString;
        }

        int nextText = mTextField.Text.Length;

        // The cursor moves by however much the text grew: typing the fourth digit at position 4
        // turns 1234 into 123-4, so the cursor goes to 5.
        int selection = index + (nextText - prevText);

        if (selection > 0 && selection <= mTextField.Text.Length)
        {
          mTextField.SetSelection(selection);
        }
        else if (mTextField.Text.Length > 0)
        {
          // When the computed position falls outside 1..length, the cursor goes just before the
          // last character.
          mTextField.SetSelection(mTextField.Text.Length - 1);
        }
      }
    }


    public void FormatCurrency(string pStr)
    {
    }

    public void AfterTextChanged(IEditable s)
    {
      if (mTextField != null)
      {
        mTextField.RemoveTextChangedListener(this);
        ApplyMask(mTextField);
        mTextField.AddTextChangedListener(this);
      }
    }

    public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
    {
    }

    public void OnTextChanged(ICharSequence s, int start, int before, int count)
    {
    }
  }
}
