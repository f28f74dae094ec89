/*
 * Runs the same per-tick control of six user-parameter fields as the service view. The difference
 * is in edit mode: it keeps raw text, handles only the first count (4) fields regardless of
 * set.which, and maps no conditions. Main reloads through ChangeState and ChangePars when
 * control.time drops outside edit mode. ChangeState reads set through FReader.GetUsers, and
 * TextColoring colours the fields by bit 3 of Bridge.Msg[22].
 */
using Android.App;
using Android.Graphics;
using Android.Widget;
using System;
using System.IO;

public class Par_User
{
	public const byte PARS = 6;
	public TextView[] Par;
	public TextView[] Txt;
	public TextView Control;
	bool last_state;
	public SendingLayout Sending;
	public short[] MAX;
	public short[] MIN;
	public string[] save_value;
	public TextView TLGM;
	public Button Write;
	public Button Send;
	public User_Settings set;
	public bool rewritten;
	const int PAR_CNT = 4;
	short time;
	public bool[] fcs;
	public void Main(ref BluetoothControl control)
	{
		if (Bridge.TLGM_user == 0) TLGM.Text = " ";
		if (Bridge.TLGM_user == 1) TLGM.Text = "ukládání..";
		if (Bridge.TLGM_user == 2) TLGM.Text = "aktualizace..";
		if (Bridge.TLGM_user == 3)
		{
			TLGM.Text = "načtení..";
			// The "loading" status clears once time/PARTS reaches 2.
			if (time / Bscs.PARTS >= 2) Bridge.TLGM_user = 0;
		}


		if (control.time < time && !control.writable) { ChangeState(Bridge.User);  ChangePars();  }
		Sending.Main(ref control, PARS, set.which, MIN, MAX, Par);
		time = control.time;
		// Leaving edit mode stores each field's text as-is into save_value.
		if (!control.writable)
		{
			if (control.writable != last_state)
				for (int i = 0; i < PARS; i++)
					save_value[i] = Par[i].Text;
		}
		else
		{
			// count is PARS - 2, so fields 4 and 5 are not tidied or clamped here.
			for (int i = 0; i < count; i++)
			{
				if (Par[i].IsFocused)
				{
					if (!fcs[i])
					{
						Par[i].Text = "";
					}
					fcs[i] = true;
				}
				else
				{
					// An emptied field falls back to the last saved text; any other text, numeric
					// or not, becomes the new saved value before clamping.
					if (Par[i].Text == "")
					{
						Par[i].Text = save_value[i];
					}
					else { save_value[i] = Par[i].Text; }
					fcs[i] = false;
					// e.g. MIN 0, MAX 10: "12" becomes "10", and "x" fails to parse and becomes
					// "0".
					if (MIN[i] < MAX[i])
					{
						try
						{ if (Convert.ToInt16(Par[i].Text) < MIN[i]) Par[i].Text = MIN[i].ToString(); }
						catch { Par[i].Text = MIN[i].ToString(); }
						if (Convert.ToInt16(Par[i].Text) > MAX[i]) Par[i].Text = MAX[i].ToString();
					}

				}
			}
		}
		last_state = control.writable;
	}
	
	public byte count = PARS - 2;
	public void ChangePars()
	{
		// Bit 3: Msg[22] = 8 gives 8/8 = 1, which is odd, so dev is true.
		TextColoring(Bridge.Msg[22]/8%2==1);
	}
	void TextColoring(bool dev)
	{
		if (dev)
		{
			Control.Text = "Regulátor pracuje podle nastavení z mobilu";
			Control.SetTextColor(Android.Graphics.Color.Red);
		}
		else
		{
			Control.Text = "Regulátor pracuje podle vlastního nastavení";
			Control.SetTextColor(Android.Graphics.Color.Blue);
		}
		for (int i = 0; i < PARS; i++)
		{
			if (dev)
			{
				Par[i].SetBackgroundColor(Android.Graphics.Color.Red);
				Par[i].SetTextColor(Android.Graphics.Color.White);
			}
			else
			{
				Par[i].SetBackgroundColor(Android.Graphics.Color.Blue);
				Par[i].SetTextColor(Android.Graphics.Color.White);
			}
			// Colours change on every call; values are filled only while no user status is shown,
			// and only for selected fields.
			if (Bridge.TLGM_user == 0)
				if (set.which[i])
					set.SPARS[i].SetValue(ref Par[i], ref Txt[i], set.which[i]);
		}
	}
	public void ChangeState(Stream stream)
	{
		// Uses the same two-pass layout as the service view: apply the current settings if the
		// switch bytes are unchanged, record the bytes, reread, then apply again.
		if (Bridge.Msg[28] == set.Last_SW1 && Bridge.Msg[29] == set.Last_SW2)
		{
			for (int i = 0; i < PARS; i++)
			{
				if (!set.which[i])
				{
					Par[i].Visibility = Android.Views.ViewStates.Gone;
					Txt[i].Visibility = Android.Views.ViewStates.Gone;
				}
				else
				{
					Par[i].Visibility = Android.Views.ViewStates.Visible;
					Txt[i].Visibility = Android.Views.ViewStates.Visible;
					MIN[i] = set.SPARS[i].MIN;
					MAX[i] = set.SPARS[i].MAX;
					Txt[i].Text = set.SPARS[i].Name;
				}
			}
		}
		set.Last_SW1 = Bridge.Msg[28];
		set.Last_SW2 = Bridge.Msg[29];
		FReader freader = new FReader();
		freader.GetUsers(stream,Bridge.Msg[29],Bridge.Msg[28], ref set);
		for (int i = 0; i < PARS; i++)
		{
			if (!set.which[i])
			{
				Par[i].Visibility = Android.Views.ViewStates.Gone;
				Txt[i].Visibility = Android.Views.ViewStates.Gone;
			}
			else
			{
				Par[i].Visibility = Android.Views.ViewStates.Visible;
				Txt[i].Visibility = Android.Views.ViewStates.Visible;
				MIN[i] = set.SPARS[i].MIN;
				MAX[i] = set.SPARS[i].MAX;
				Txt[i].Text = set.SPARS[i].Name;
			}
		}
		
	}

}
