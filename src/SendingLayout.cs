/*
 * Manages up to six editable rows, each with a minimum label, a numeric value field and a maximum
 * label. The rows are shown only while BluetoothControl.writable is true. Main is polled: it
 * rebuilds the rows whenever writable changes. While writable, it keeps each row's value in step
 * with a matching external TextView and clamps unfocused values into their range.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;

public class SendingLayout : Activity
{
    public const int ROWS = 6;

    public LinearLayout layout;

    public global::Android.Content.Res.Resources Resourc;

    public bool last = false;

    public TextView[] MIN = new TextView[ROWS];
    public TextView[] VAL = new TextView[ROWS];
    public TextView[] MAX = new TextView[ROWS];

    public int ammo;

    /// <summary>
    /// When not writable, the whole layout is made invisible but the rows are left as they are.
    /// </summary>
    public void Inicialize(bool Writable, int NUM, bool[] which, short[] Min, short[] Max)
    {
        {
            if (Writable)
            {
                layout.Visibility = ViewStates.Visible;
                layout.SetVerticalGravity(GravityFlags.Center);
                Inicialize(NUM, which, Min, Max);
            }
            else
            {
                layout.Visibility = ViewStates.Invisible;
            }
        }
    }

    /// <summary>
    /// NUM must not exceed ROWS. Rows from NUM up to ROWS − 1 are always hidden, and rows below NUM
    /// follow which.
    /// </summary>
    private void Inicialize(int NUM, bool[] which, short[] Min, short[] Max)
    {
        ammo = NUM;
        for (int i = 0; i < NUM; i++)
        {
            if (which[i])
            {
                MIN[i].Visibility = ViewStates.Visible;
                VAL[i].Visibility = ViewStates.Visible;
                MAX[i].Visibility = ViewStates.Visible;
                MIN[i].Gravity = GravityFlags.Left;
                VAL[i].Gravity = GravityFlags.Center;
                MAX[i].Gravity = GravityFlags.Right;
                VAL[i].Focusable = true;
                VAL[i].Enabled = true;
                VAL[i].Clickable = true;
                VAL[i].SetCursorVisible(true);
                VAL[i].FocusableInTouchMode = true;

                VAL[i].InputType = Android.Text.InputTypes.ClassNumber;

                MIN[i].Text = Min[i].ToString();
                MAX[i].Text = Max[i].ToString();
            }
            else
            {
                MIN[i].Visibility = ViewStates.Gone;
                VAL[i].Visibility = ViewStates.Gone;
                MAX[i].Visibility = ViewStates.Gone;
            }
        }
        for (int i = 0; NUM + i < ROWS; i++)
        {
            MIN[NUM + i].Visibility = ViewStates.Gone;
            VAL[NUM + i].Visibility = ViewStates.Gone;
            MAX[NUM + i].Visibility = ViewStates.Gone;
        }
    }

    public void Main(ref BluetoothControl ctrl, int NUM, bool[] which, short[] Min, short[] Max, TextView[] vals)
    {
        if (last != ctrl.writable)
        {
            Inicialize(ctrl.writable, NUM, which, Min, Max);
            last = ctrl.writable;
            // Clearing and restoring Focusable drops focus from a field that was being edited when
            // the mode changed.
            for (int i = 0; i < NUM; i++)
            {
                if (VAL[i].IsFocused || vals[i].IsFocused)
                {
                    VAL[i].Focusable = false; VAL[i].Focusable = true;
                    vals[i].Focusable = false; vals[i].Focusable = true;
                }
            }
        }
        if (last == true)
        {
            for (int i = 0; i < NUM; i++)
            {
                VAL[i].FocusableInTouchMode = true;
                vals[i].Focusable = true; vals[i].FocusableInTouchMode = true;
                VAL[i].Focusable = true;

                if (VAL[i].IsFocused)
                {
                    vals[i].RequestFocusFromTouch();
                }

                // The focused field wins when the two texts differ; otherwise VAL takes the
                // external text.
                if (vals[i].Text != VAL[i].Text)
                {
                    if (VAL[i].IsFocused)
                    {
                        vals[i].Text = VAL[i].Text;
                    }
                    else
                    {
                        VAL[i].Text = vals[i].Text;
                    }
                }
                // Only fields not being edited are checked, so typing is not interrupted. Text
                // that does not parse resets to Min. Out-of-range values are clamped into both
                // fields; for example, Min 0 and Max 100 turn "150" into "100".
                if (!VAL[i].IsFocused && !vals[i].IsFocused)
                {
                    short value;
                    try
                    {
                        value = System.Convert.ToInt16(VAL[i].Text);
                    }
                    catch
                    {
                        VAL[i].Text = MIN[i].Text;
                        value = Min[i];
                    }
                    if (value < Min[i])
                    {
                        value = (Min[i]);
                        VAL[i].Text = value.ToString();
                        vals[i].Text = value.ToString();
                    }
                    if (value > Max[i])
                    {
                        value = (Max[i]);
                        VAL[i].Text = value.ToString();
                        vals[i].Text = value.ToString();
                    }
                }
            }
        }
    }
}
