/*
 * Drives six service-parameter fields on each periodic tick. Main shows a status line. When
 * control.time drops while editing is off, it reloads the field layout from a stream and refreshes
 * the values. In edit mode it tidies each visible field as focus moves. ChangeState rebuilds
 * visibility, labels and MIN/MAX limits from set after FReader.GetServs refills it, and ChangePars
 * then fills values and colours the fields by one bit of Bridge.Msg[22]. CatchCond turns
 * non-numeric entries into condition values, while save_value, fcs and time carry state between
 * ticks.
 */
using Android.App;
using Android.Graphics;
using Android.Widget;
using System;
using System.IO;

public class Par_Serv
{
	public const byte PARS = 6;
	public TextView[] Par;
	public TextView[] Txt;
	public TextView TLGM;
	public TextView Control;
	public Button Write;
	public Button Send;
	public Serv_Settings set;
	public SendingLayout Sending;
	public short[] MAX;
	public short[] MIN;
	public string[] save_value;
	/// <summary>
	/// Previous control.time; a smaller new value is what triggers a reload in Main.
	/// </summary>
	short time;
	bool last_state;
	/// <summary>
	/// Per-field flag recording that focus was already seen, so focusing empties the text only
	/// once.
	/// </summary>
	public bool[] fcs;

	public bool rewritten;
	public void Main(ref BluetoothControl control)
	{
		if (Bridge.TLGM_serv == 0) TLGM.Text = " ";
		if (Bridge.TLGM_serv == 1) TLGM.Text = "ukládání..";
		if (Bridge.TLGM_serv == 2) TLGM.Text = "aktualizace..";
		if (Bridge.TLGM_serv == 3)
        {
			TLGM.Text = "získání..";
			// The "getting" status clears itself once time/PARTS reaches 2, so from time 40 upward.
			if (time / Bscs.PARTS >= 2) Bridge.TLGM_serv = 0;
        }


		if (time > control.time && !control.writable)
        { ChangeState(Bridge.Serv); ChangePars(); }
		time = control.time;
		Sending.Main(ref control, PARS, set.which, MIN, MAX,Par);
		// On every edit-mode toggle, keep each field's numeric text; text that fails as UInt16
		// leaves the old saved value. Entering edit mode also writes the saved value into both Par
		// and Sending.VAL.
		if (control.writable != last_state) for (int i = 0; i < PARS; i++)
			{
				try { save_value[i] = Convert.ToUInt16(Par[i].Text).ToString(); }
				catch { }
					
				if (control.writable)
				{
					Par[i].Text = save_value[i];
					Sending.VAL[i].Text = save_value[i];
				}
			}
		
		if (control.writable)
        {
			for(int i = 0; i < PARS; i++)
            {
					if (set.which[i])
					{
						// Gaining focus empties the field once; losing it with empty text puts the
						// saved value back.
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
							if (Par[i].Text == "")
							{
								Par[i].Text = save_value[i];
							}
							else
							{
								try
								{ save_value[i] = Convert.ToUInt16(Par[i].Text).ToString(); }
								catch
								{ Par[i].Text = CatchCond(ref Par[i], save_value[i], i); }
							}
							fcs[i] = false;
							// Clamp only when a real range exists; e.g. MIN 5, MAX 30: "40"
							// becomes "30", and text that fails to parse becomes "5".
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
        }
		last_state = control.writable;
	}
	/// <summary>
	/// Returns saved_value unless the field text equals one of that parameter's condition strings;
	/// then it returns that condition's value plus one, so value 2 gives "3". If several match, the
	/// last one wins.
	/// </summary>
	public string CatchCond(ref TextView txtview, string saved_value,int which)
    {
		string x = saved_value;
        for (int i = 0; i < SPARS.MaxConds; i++)
        {
			if(set.SPARS[which].cond[i].happen.str==txtview.Text)
            {
				x = (set.SPARS[which].cond[i].value+1).ToString();
			}
        }
		return x;
    }
	public byte count = PARS - 2;
	public void ChangePars()
	{
		// Tests bit 5 of byte 22: 0x20 gives 32/32 = 1, which is odd, so dev is true.
		TextChange(Bridge.Msg[22] / 32 % 2 == 1);
	}
	void TextChange(bool dev)
	{
		// While any status is shown, the method returns early and changes neither values nor
		// colours.
		if (Bridge.TLGM_serv == 0)
		{
			for (int i = 0; i < PARS; i++)
			{
				if (set.which[i])
				   set.SPARS[i].SetValue(ref Par[i],ref Txt[i],set.which[i]);
			}
		}
		else return;
		// Red marks control by the phone's settings, blue by the controller's own settings.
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
		}
	}
	public void ChangeState(Stream stream)
	{
		// If both switch bytes equal the last recorded ones, the layout from the current settings
		// is applied before rereading.
		if (Bridge . Msg[28]==set.Last_SW1&& Bridge.Msg[29] == set.Last_SW2)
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
		FReader fReader = new FReader();
		// Byte 29 is passed before byte 28 here; GetServs refills set, which then drives
		// visibility, labels and limits.
		fReader.GetServs(stream, Bridge.Msg[29], Bridge.Msg[28], ref set);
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
