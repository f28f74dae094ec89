/*
 * Refreshes a grid of 15 parameter rows from the latest telegram. Main is polled with the
 * BluetoothControl and acts only after a new telegram resets control.time. The parameter set is
 * reloaded from a stream only when telegram bytes 28 and 29 change. Row visibility and labels
 * follow set.which and set.SPARS, and ChangePars then writes each value.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using Java.Lang;
using System.IO;

public class Par_Info
{
	public const byte PARS = 15;
	public Info_Settings set;
	public TextView[] Par;
	public TextView[] Txt;
    private short time;

    public void Main(ref BluetoothControl control)
	{
        // control.time falls back to 0 when a telegram arrives, so a stored value above it means
        // new data.
        if (time > control.time)
        {
            ChangeState(Bridge.Info);
            ChangePars();
        }
        time = control.time;
    }

	public void ChangePars()
	{
		for (int cnt = 0; cnt < PARS; cnt++)
		{
			set.SPARS[cnt].SetValue(ref Par[cnt], ref Txt[cnt], set.which[cnt]);
		}
	}

	public void ChangeState(Stream stream)
    {

        // Unchanged bytes 28 and 29 mean the current set still applies, and only visibility and
        // names are redone.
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
					Txt[i].Text = set.SPARS[i].Name;
				}
			}
			return;
		}
		set.Last_SW1 = Bridge.Msg[28];
		set.Last_SW2 = Bridge.Msg[29];

		FReader freader = new FReader();

		// Note the argument order: byte 29 is passed before byte 28.
		freader.GetInfos(stream, Bridge.Msg[29], Bridge.Msg[28], ref set);
		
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
				Txt[i].Text = set.SPARS[i].Name;
			}
		}
	}
}
