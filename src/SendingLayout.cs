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
    /// Shows up to ROWS editable rows with their limits only when writable; other rows are hidden.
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

    private void Inicialize(int NUM, bool[] which, short[] Min, short[] Max)
    {
        ammo = NUM;
        for (int xd = 0; xd < NUM; xd++)
        {
            if (which[xd])
            {
                MIN[xd].Visibility = ViewStates.Visible;
                VAL[xd].Visibility = ViewStates.Visible;
                MAX[xd].Visibility = ViewStates.Visible;
                MIN[xd].Gravity = GravityFlags.Left;
                VAL[xd].Gravity = GravityFlags.Center;
                MAX[xd].Gravity = GravityFlags.Right;
                VAL[xd].Focusable = true;
                VAL[xd].Enabled = true;
                VAL[xd].Clickable = true;
                VAL[xd].SetCursorVisible(true);
                VAL[xd].FocusableInTouchMode = true;

                VAL[xd].InputType = Android.Text.InputTypes.ClassNumber;

                MIN[xd].Text = Min[xd].ToString();
                MAX[xd].Text = Max[xd].ToString();
            }
            else
            {
                MIN[xd].Visibility = ViewStates.Gone;
                VAL[xd].Visibility = ViewStates.Gone;
                MAX[xd].Visibility = ViewStates.Gone;
            }
        }
        // Rows from NUM up to ROWS are hidden; NUM above ROWS would overrun the arrays.
        for (int xd = 0; NUM + xd < ROWS; xd++)
        {
            MIN[NUM + xd].Visibility = ViewStates.Gone;
            VAL[NUM + xd].Visibility = ViewStates.Gone;
            MAX[NUM + xd].Visibility = ViewStates.Gone;
        }
    }

    public void Main(ref BluetoothControl ctrl, int NUM, bool[] which, short[] Min, short[] Max, TextView[] vals)
    {
        // Rebuild on a writable change, and focus is dropped from any focused field by toggling
        // Focusable.
        if (last != ctrl.writable)
        {
            Inicialize(ctrl.writable, NUM, which, Min, Max);
            last = ctrl.writable;
            for (int xd = 0; xd < NUM; xd++)
            {
                if (VAL[xd].IsFocused || vals[xd].IsFocused)
                {
                    VAL[xd].Focusable = false; VAL[xd].Focusable = true;
                    vals[xd].Focusable = false; vals[xd].Focusable = true;
                }
            }
        }
        if (last == true)
        {
            for (int xd = 0; xd < NUM; xd++)
            {
                VAL[xd].FocusableInTouchMode = true;
                vals[xd].Focusable = true; vals[xd].FocusableInTouchMode = true;
                VAL[xd].Focusable = true;

                if (VAL[xd].IsFocused)
                {
                    vals[xd].RequestFocusFromTouch();
                }

                // The focused field of each pair wins; otherwise VAL takes the value from vals.
                if (vals[xd].Text != VAL[xd].Text)
                {
                    if (VAL[xd].IsFocused)
                    {
                        vals[xd].Text = VAL[xd].Text;
                    }
                    else
                    {
                        VAL[xd].Text = vals[xd].Text;
                    }
                }
                // Validate only once neither field has focus, so typing is not interrupted. Text
                // that does not parse becomes Min, and values are clamped to Min..Max.
                if (!VAL[xd].IsFocused && !vals[xd].IsFocused)
                {
                    short value;
                    try
                    {
                        value = System.Convert.ToInt16(VAL[xd].Text);
                    }
                    catch
                    {
                        VAL[xd].Text = MIN[xd].Text;
                        value = Min[xd];
                    }
                    if (value < Min[xd])
                    {
                        value = (Min[xd]);
                        VAL[xd].Text = value.ToString();
                        vals[xd].Text = value.ToString();
                    }
                    if (value > Max[xd])
                    {
                        value = (Max[xd]);
                        VAL[xd].Text = value.ToString();
                        vals[xd].Text = value.ToString();
                    }
                }
            }
        }
    }
}
