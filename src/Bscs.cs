/*
 * Turns a text layout file into parameter descriptions and uses them to show live values taken
 * from the shared Bridge.Msg cells. FReader finds the block whose header line is "SW2 SW1", then
 * parses "par" entries into the SPARS slots of a User, Serv or Info settings object, or reads an
 * offset and text for Image_Settings. Each SPARS turns one cell, or one bit of cell 22 or 30, into
 * a number with its scale and offsets. It then runs its CONDITION list, whose HAPPEN entries can
 * replace the text, recolour, rename or hide the views. Build must run before Nullify or parsing,
 * because both fill objects that only Build creates. GetStrings must fill Bridge.Texts before any
 * "#" text reference is parsed.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Linq;
using Android.Graphics;
using System.IO;
using Android.Text;

/// <summary>
/// Drives the on-screen timer from the tick counter kept in BluetoothControl, with PARS ticks per
/// displayed second.
/// </summary>
public class Bscs
{
    //Структура для отображения времени
    public TextView timer;

    //Логика работы кнопок
    public Button[] tab;

    //Количество кнопок
    public const byte TABS = 4;

    //Количество таймеров: раз в секунду
    public const byte PARTS = 20;
    /// <summary>
    /// control.time as seen at the end of the previous Timer call, used to notice when the counter
    /// has gone backwards.
    /// </summary>
    public short Count;
    /// <summary>
    /// Called once per tick. Returns 0 normally, or the whole seconds the previous run reached when
    /// the counter has been reset since the last call.
    /// </summary>
    public byte Timer(ref BluetoothControl control)
    {
        timer.Text = (control.time / PARTS).ToString();
        // Past 100 ticks, Listen is called on every whole second: at time 120, 140 and so on, but
        // not at 110.
        if (control.time > 100 && control.time % PARTS == 0)
        {
            control.Listen();
        }
        // From 17 seconds onward (time 340 or more) the digits turn black; below that they are
        // white.
        if (control.time >= 17 * PARTS)
        {
            timer.SetTextColor(Color.Black);
        }
        else
        {
            timer.SetTextColor(Color.White);
        }
        control.time++;
        // Count is compared after the increment, so a reset shows up as Count being larger than
        // the new time. For example, Count 400 and time reset to 0 become time 1, and the call
        // returns 400 / 20 = 20.
        if (Count > control.time)
        {
            short rettime = Count;
            Count = control.time;
            return (byte)(rettime / PARTS);
        }
        Count = control.time;
        return 0;
    }
}

//Класс, описывающий цветовые параметры
public class ARGB
{
    //Прозрачность
    public byte alpha;

    //RGB
    public byte red;
    public byte blue;
    public byte green;
}

//Класс, описывающий состояние параметра
public class HAPPEN
{
    //Количество цветовых параметров
    const byte ArgbAmm = 3;

    //Флаг
    public byte flag;
    //бит 0 - текст
    //бит 1 - цвет фона
    //бит 2 - цвет текста
    //бит 4 - название
    //бит 7 - скрытие

    //ARGB
    public ARGB[] argb = new ARGB[ArgbAmm];
    /// <summary>
    /// Replacement text, applied only through the caller's txt buffer when bit 0 of flag is set.
    /// </summary>
    public string str;
    /// <summary>
    /// Replacement caption for the name view, applied when bit 4 of flag is set.
    /// </summary>
    public string name;
    public byte status;

    //Показать состояние
    public void Happen(ref TextView par, ref TextView tv, bool cond, ref string txt)
    {
        //Если состояние не выполнено
        if (!cond)
        {
            //Если флаг включения
            if (flag / 128 % 2 == 1)
            {
                // With the hide bit set, a false condition shows both views again, so a hide done
                // on an earlier pass is undone once the condition stops holding. Without the hide
                // bit, a false condition changes nothing.
                par.Visibility = ViewStates.Visible;
                tv.Visibility = ViewStates.Visible;
            }
            return;
        }
        //Если флаг текста
        if (flag % 2 == 1)
        {
            // The text goes into the caller's buffer and not straight into par.Text, because later
            // conditions still parse par.Text as a number.
            txt = str;
        }
        //Если флаг фона
        if ((flag / 2) % 2 == 1)
        {
            // argb[0] holds the background colour and argb[1] the text colour. Color.Argb takes
            // red, green, blue in that order, while the fields are declared red, blue, green.
            par.SetBackgroundColor(Color.Argb(argb[0].alpha, argb[0].red, argb[0].green, argb[0].blue));
        }
        //Если флаг цвета текста
        if ((flag / 4) % 2 == 1)
        {
            par.SetTextColor(Color.Argb(argb[1].alpha, argb[1].red, argb[1].green, argb[1].blue));
        }
        //Если флаг названия
        if ((flag / 16) % 2 == 1)
        {
            tv.Text = name;
        }
        //Если флаг выключения
        if ((flag / 128) % 2 == 1)
        {
            // Hiding is checked last, so a condition can restyle the views and hide them in the
            // same pass.
            par.Visibility = ViewStates.Gone;
            tv.Visibility = ViewStates.Gone;
        }
    }

    //Обнуление данных
    public void Nullify()
    {
        // The argb entries must already exist from Build, or this loop throws
        // NullReferenceException. The name field is left as it was.
        status = 0;
        flag = 0;
        str = "";
        //Цвета
        for (int a = 0; a < ArgbAmm; a++)
        {
            argb[a].alpha = 0;
            argb[a].red = 0;
            argb[a].green = 0;
            argb[a].blue = 0;
        }
    }

    //Построение состояния
    public void Build()
    {
        // Creates the colour objects that Happen and Nullify dereference; it has to run once
        // before either of them.
        for (int a = 0; a < ArgbAmm; a++)
        {
            argb[a] = new ARGB();
        }
    }
}

//Класс, описывающий условие
public class CONDITION
{
    //Значение ячейки сравнения
    public Int16 value;

    //Значение параметра сравнения
    public Int16 value2;

    //Как сравнивать
    public byte cond;
    /*
    0 - =
    1 - <
    2 - >
    3 - ==
    4 - алгоритм
    */

    //Состояния
    public HAPPEN happen;

    //Условие
    public void Condition(ref TextView par, ref TextView tv, ref string txt)
    {
        //Парметр
        Int16 numb = Convert.ToInt16(par.Text);
        // numb comes from the text SetValue has just written. Convert.ToInt16 throws if that text
        // is not a number in the Int16 range. Codes outside 0–4, such as the 255 that Cond returns
        // for an unknown word, match no case, so the condition does nothing.
        switch (cond)
        {
            //Параметр равен ячейке
            case 0:
                happen.Happen(ref par, ref tv, numb == value, ref txt);
                break;

            //Параметр меньше ячейки
            case 1:
                happen.Happen(ref par, ref tv, numb < value, ref txt);
                break;

            //Параметр больше ячейки
            case 2:
                happen.Happen(ref par, ref tv, numb > value, ref txt);
                break;

            //Ячейка и бит в ячейке
            case 3:
                // Codes below 32 compare a whole cell with value2. Codes 32–47 name one bit of
                // cell 30 or cell 22, the same encoding that StrToB produces for flag names.
                if (value < 32)
                {
                    happen.Happen(ref par, ref tv, Bridge.Msg[value] == value2, ref txt);
                }
                else
                {
                    byte ind = 0;
                    byte rad = 1;
                    // Codes 32–39 give cell 30 and 40–47 give cell 22. Any larger code leaves ind
                    // at 0, so cell 0 is tested.
                    if ((value - 32) / 8 == 0)
                    {
                        ind = 30;
                    }
                    if ((value - 32) / 8 == 1)
                    {
                        ind = 22;
                    }
                    // Because 32 is a multiple of 8, value % 8 is the bit number within the group.
                    // rad becomes 2 raised to that bit.
                    for (int a = 0; a < value % 8; a++)
                    {
                        rad *= 2;
                    }
                    // For value 41: (41 - 32) / 8 = 1 selects cell 22, and 41 % 8 = 1 gives rad 2.
                    // The test is then whether bit 1 of Msg[22] equals value2.
                    happen.Happen(ref par, ref tv, Bridge.Msg[ind] / rad % 2 == value2, ref txt);
                }
                break;

            //Работа алгоритмов      
            case 4:
                // Only algorithm 0 exists. For any other number Happen is not called, so even a
                // hide from an earlier pass is not undone.
                if (value == 0)
                {
                    happen.Happen(ref par, ref tv, (this.Algoritmus0() == value2), ref txt);
                }
                break;
        }
    }

    //Алгоритм №0
    public Int16 Algoritmus0()
    {
        Int16 ret = 0;
        // The result is 1 if any one of three things holds: cell 27 minus cell 26 is zero or less
        // (the subtraction is done in int, so it can go negative), BluetoothControl.Flag on cell
        // 30 with 6 is false, or it is true with 4. Otherwise the result is 0.
        if (Bridge.Msg[27] - Bridge.Msg[26] <= 0 || !BluetoothControl.Flag(Bridge.Msg[30], 6) || BluetoothControl.Flag(Bridge.Msg[30], 4))
        {
            ret = 1;
        }
        return ret;
    }
    //Обнуление данных
    public void Nullify()
    {
        // Clears the comparison, then the attached HAPPEN. happen must exist, so Build has to run
        // first.
        this.value2 = 0;

        this.value = 0;

        this.cond = 0;
        happen.Nullify();
    }
    //Построение условия
    public void Build()
    {
        // Must run before Nullify or parsing, since both dereference happen and its colour
        // entries.
        this.happen = new HAPPEN();
        happen.Build();
    }
}

//Класс, описывающий индексы ячеек
public class INDEX
{
    //Индекс ячейки
    public byte index;
    //Индекс бита в ячейке, в случае, если нужно работать не с ячейкой, а с битом
    public byte flag;
}

//Класс, описывающий структуру параметра
public class SPARS
{
    //Число условий
    public const byte MaxConds = 10;

    //Условия
    public CONDITION[] cond = new CONDITION[MaxConds];

    //Индекс
    public INDEX index;

    //Число условий
    public int CondCnt;

    //Тип
    public byte type;
    //0 - беззнаковый
    //1 - знаковый

    //Имя
    public string Name;
    public string PostCond;

    //Знаменатель
    public byte divide;

    //Числитель
    public byte times;

    //Алгоритм
    public byte algoritmus;

    //Прибавить
    public byte add;

    //Вычесть
    public byte sub;
    /// <summary>
    /// Cell whose value is subtracted from the scaled reading. Any value of 32 or more means
    /// nothing is subtracted.
    /// </summary>
    public byte minus;

    //Минимум
    public Int16 MIN;

    //Максимум
    public Int16 MAX;

    //Присвоить значение
    public void SetValue(ref TextView Tv, ref TextView name, bool active)
    {
        //Если параметр неактивен, выходим
        if (!active)
        {
            // An inactive parameter leaves both views exactly as they were, including any earlier
            // hide or recolour.
            return;
        }
        string txt;
        //Если параметр у нас в битах
        if (index.index == 22 || index.index == 30)
        {
            // Cells 22 and 30 always show a single bit, selected by index.flag, as "0" or "1". For
            // index.flag 3, ind is 8 and the shown digit is (Msg[cell] / 8) % 2.
            int ind = 1;
            for (int i = 0; i < index.flag; i++)
            {
                ind *= 2;
            }
            Tv.Text = ((Bridge.Msg[index.index] / ind) % 2).ToString();
        }
        else
        {
            // order stays 0 when minus is 32 or more. That is the value Nullify sets and the value
            // StrToB returns for an unknown name.
            byte order = 0;
            if (minus < 32)
            {
                order = Bridge.Msg[minus];
            }
            if (type == 0)
            {
                // This is integer arithmetic, so division truncates. For Msg 200, times 1, divide
                // 2, no minus cell, add 0 and sub 40, the result is 100 - 40 = 60. divide must not
                // be 0; Nullify sets it to 1.
                Tv.Text = ((Bridge.Msg[index.index] * times / divide) - order + add - sub).ToString();
            }
            if (type == 1)
            {
                // The cast reads the cell as signed, so 200 becomes -56 before scaling. A type
                // other than 0 or 1 leaves Tv.Text unchanged.
                Tv.Text = (((sbyte)Bridge.Msg[index.index] * times / divide) - order + add - sub).ToString();
            }
        }
        //Буфер для изменений
        txt = "";
        //Выполнить все условия
        for (int i = 0; i < this.CondCnt; i++)
        {
            // Conditions run in file order and share one buffer, so when several of them set text,
            // the last true one wins.
            cond[i].Condition(ref Tv, ref name, ref txt);
        }
        //Если есть изменения, меняем отображаемое значение
        if (txt != "")
        {
            // The number stays on screen unless some condition supplied replacement text.
            Tv.Text = txt;
        }
    }

    //Обнуление данных
    public void Nullify()
    {
        index.flag = 0;
        index.index = 0;
        CondCnt = 0;
        // A neutral scale of times 1 and divide 1, so a parameter with no "fraction:" entry shows
        // the raw cell.
        divide = 1;
        times = 1;
        sub = 0;
        add = 0;
        MIN = 0;
        MAX = 0;
        // 32 marks "no minus cell" for SetValue.
        minus = 32;
        type = 0;
        // Name is not reset here.
        for (int i = 0; i < MaxConds; i++)
        {
            cond[i].Nullify();
        }
    }

    //Построение параметра
    public void Build()
    {
        // Creates the index and all MaxConds conditions up front, so the parser can fill slots
        // without allocating.
        index = new INDEX();
        for (int i = 0; i < MaxConds; i++)
        {
            cond[i] = new CONDITION();
            cond[i].Build();
        }
    }
}

//Класс, описывающий структуру экранов
public class User_Settings
{
    //Число параметров
    public int Par_count = 4;

    //Параметры
    public SPARS[] SPARS = new SPARS[Par_User.PARS];
    /// <summary>
    /// which[i] marks the slots that the last parsed block defined.
    /// </summary>
    public bool[] which = new bool[Par_User.PARS];
    public int Last_SW1;
    public int Last_SW2;
    //Обнуление данных
    public void Nullify()
    {
        // Par_count starts at 4 but is reset to 0 here. Every SPARS slot must already exist from
        // Build.
        Par_count = 0;
        BoolNullify();
        for (int i = 0; i < Par_User.PARS; i++)
        {
            SPARS[i].Nullify();
        }
    }
    //Обнуление данных
    void BoolNullify()
    {
        for (int j = 0; j < Par_User.PARS; j++)
        {
            which[j] = false;
            // The same marks are mirrored into the shared Bridge.User_pars array, so other code
            // can see which slots are in use.
            Bridge.User_pars[j] = false;
        }
    }
    //Построение экрана
    public void Build()
    {
        for (int i = 0; i < Par_User.PARS; i++)
        {
            SPARS[i] = new SPARS();
            SPARS[i].Build();
        }
    }
}

//Класс, описывающий структуру экранов
public class Serv_Settings
{
    //Число параметров
    public int Par_count = 4;

    //Параметры
    public SPARS[] SPARS = new SPARS[Par_Serv.PARS];
    public bool[] which = new bool[Par_Serv.PARS];
    public int Last_SW1;
    public int Last_SW2;
    //Обнуление данных
    public void Nullify()
    {
        Par_count = 0;
        BoolNullify();
        for (int i = 0; i < Par_Serv.PARS; i++)
        {
            SPARS[i].Nullify();
        }
    }
    //Обнуление данных
    void BoolNullify()
    {
        for (int j = 0; j < Par_Serv.PARS; j++)
        {
            which[j] = false;
            Bridge.Serv_pars[j] = false;
        }
    }
    //Построение экрана
    public void Build()
    {
        for (int i = 0; i < Par_Serv.PARS; i++)
        {
            SPARS[i] = new SPARS();
            SPARS[i].Build();
        }
    }
}

//Класс, описывающий структуру экранов
public class Info_Settings
{
    //Число параметров
    public int Par_count;

    //Параметры
    public SPARS[] SPARS = new SPARS[Par_Info.PARS];
    public bool[] which = new bool[Par_Info.PARS];
    public int Last_SW1;

    public int Last_SW2;
    //Обнуление данных
    public void Nullify()
    {
        Par_count = 0;
        BoolNullify();
        for (int i = 0; i < Par_Info.PARS; i++)
        {
            SPARS[i].Nullify();
        }
    }
    //Обнуление данных
    void BoolNullify()
    {
        for (int j = 0; j < Par_Info.PARS; j++)
        {
            // Unlike the user and service screens, info slots are not mirrored into Bridge.
            which[j] = false;
        }
    }
    //Построение экрана
    public void Build()
    {
        for (int i = 0; i < Par_Info.PARS; i++)
        {
            SPARS[i] = new SPARS();
            SPARS[i].Build();
        }
    }
}
//Класс, описывающий структуру экранов
public class Image_Settings
{
    public int Last_SW1;
    public int Last_SW2;
    /// <summary>
    /// GetImages sets offset and text. Nullify clears neither of them, so text from an earlier read
    /// is kept if a block has no text words.
    /// </summary>
    public byte offset;
    public string text;

    //Обнуление данных
    public void Nullify()
    {
    }
    //Построение экрана
    public void Build()
    {
    }
}
/// <summary>
/// Reads the layout file with one shared StreamReader. Each public method creates that reader, and
/// every private helper reads from it.
/// </summary>
class FReader
{
    private StreamReader str;

    //Получение строчек
    public void GetStrings(Stream stream)
    {
        byte cnt;
        str = new StreamReader(stream);
        // Loads at most 200 lines into Bridge.Texts; a "#" reference in a name or text picks one
        // of them by index.
        for (cnt = 0; !str.EndOfStream && cnt < 200; cnt++)
        {
            Bridge.Texts[cnt] = str.ReadLine();
        }
        str.Dispose();
    }

    //Получение пользовательских параметров
    public string GetUsers(Stream stream, byte SW2, byte SW1, ref User_Settings set)
    {
        str = new StreamReader(stream);
        // The settings are cleared before the block is searched for, so a missing block leaves an
        // empty screen and not the previous one. The return value is always "".
        set.Nullify();
        if (!GetBlock(SW2, SW1))
        {
            str.Close();
            return "";
        }
        GetUserPar(ref set);
        // The stream is closed here as well as through the reader. GetInfos closes only the
        // reader.
        stream.Close();
        stream.Dispose();
        str.DiscardBufferedData();
        str.Close();
        str.Dispose();
        return "";
    }

    private void GetUserPar(ref User_Settings set)
    {
        string word;
        byte cnt = 0;
        // Scans words until the separator or end of file. Anything that is not "par" or the
        // separator is skipped.
        while (!str.EndOfStream)
        {
            word = ReadWord();
            if (word == "par")
            {
                word = ReadWord();
                // The slot number must fit in a byte and be below the array length, or Convert or
                // the indexer throws.
                cnt = Convert.ToByte(word);
                set.which[cnt] = true;
                Bridge.User_pars[cnt] = true;
                GetPar(ref set.SPARS[cnt]);
            }
            // The long dash word ends the block, so entries of the following page are not read.
            if (word == "------------------------------------------------------------------------------------------")
            {
                break;
            }
        }
    }

    //Получение сервисных параметров
    public string GetServs(Stream stream, byte SW2, byte SW1, ref Serv_Settings set)
    {
        str = new StreamReader(stream);
        set.Nullify();
        if (!GetBlock(SW2, SW1))
        {
            str.Close();
            return "";
        }
        GetServPar(ref set);
        stream.Close();
        stream.Dispose();
        str.DiscardBufferedData();
        str.Close();
        str.Dispose();
        return "";
    }

    private void GetServPar(ref Serv_Settings set)
    {
        string word;
        byte cnt = 0;
        while (!str.EndOfStream)
        {
            word = ReadWord();
            if (word == "par")
            {
                word = ReadWord();
                cnt = Convert.ToByte(word);
                set.which[cnt] = true;
                Bridge.Serv_pars[cnt] = true;
                GetPar(ref set.SPARS[cnt]);
            }
            if (word == "------------------------------------------------------------------------------------------")
            {
                break;
            }
        }
    }

    //Получение параметров
    public string GetInfos(Stream stream, byte SW2, byte SW1, ref Info_Settings set)
    {
        str = new StreamReader(stream);
        set.Nullify();
        if (!GetBlock(SW2, SW1))
        {
            str.Close();
            return "";
        }
        GetInfoPar(ref set);
        str.DiscardBufferedData();
        str.Close();
        str.Dispose();
        return "";
    }
    private void GetInfoPar(ref Info_Settings set)
    {
        string word;
        byte cnt = 0;
        while (!str.EndOfStream)
        {
            word = ReadWord();
            if (word == "par")
            {
                word = ReadWord();
                cnt = Convert.ToByte(word);
                set.which[cnt] = true;
                GetPar(ref set.SPARS[cnt]);
            }
            if (word == "------------------------------------------------------------------------------------------")
            {
                break;
            }
        }
    }

    //Получение параметров
    public string GetImages(Stream stream, byte SW2, byte SW1, ref Image_Settings set)
    {
        str = new StreamReader(stream);
        string a;
        set.Nullify();
        if (!GetBlock(SW2, SW1))
        {
            str.Close();
            return "";
        }
        // Lines are skipped up to a line that is exactly "BEGIN". The words after it are read with
        // ReadWord.
        do
        {
            a = str.ReadLine();
        }
        while (a != "BEGIN" && !str.EndOfStream);
        // The first word after BEGIN must be a number from 0 to 255.
        string word = ReadWord();
        set.offset = Convert.ToByte(word);
        word = ReadWord();
        // The remaining words up to the dash separator are joined with single spaces into
        // set.text.
        if (word != "------------------------------------------------------------------------------------------")
        {
            set.text = word;
            word = ReadWord();
            while (word != "------------------------------------------------------------------------------------------")
            {
                set.text += " ";
                set.text += word;
                word = ReadWord();
            }
        }
        str.DiscardBufferedData();
        str.Close();
        str.Dispose();
        return "";
    }
    private void GetPar(ref SPARS par)
    {
        byte whichbyte;
        // Keyword parser for one "par" entry, running until "end". The tests run one after another
        // on the same word, so a word that one branch reads can be matched again by a later test
        // in the same pass. Each pass reads one new word at its end.
        string word = ReadWord();
        while (word != "end" && !str.EndOfStream)
        {
            if (word == "add:")
            {
                word = ReadWord();
                par.add = Convert.ToByte(word);
            }
            if (word == "sub:")
            {
                word = ReadWord();
                par.sub = Convert.ToByte(word);
            }
            if (word == "byte:")
            {
                word = ReadWord();
                par.index.index = StrToB(word);
                // A code above 31 is a named flag bit: it is split into a cell number and a bit
                // number.
                if (par.index.index > 31)
                {
                    whichbyte = par.index.index;
                    // With k = (code - 32) / 8, the cell is 30 - 30k + 22k: k 0 gives cell 30 and
                    // k 1 gives cell 22. P_BLV (41) therefore becomes cell 22, bit 1. StrToB
                    // returns at most 47, so k is never above 1.
                    par.index.index = (byte)(30 - (whichbyte - 32) / 8 * 30 + (whichbyte - 32) / 8 * 22);
                    par.index.flag = (byte)(whichbyte % 8);
                }
                // After PRIZN or PRIZN3, the next word gives the bit, either as a number or as a
                // flag name.
                if (word.Contains("PRIZN"))
                {
                    word = ReadWord();
                    par.index.flag = Convertflag(word);
                }
            }
            if (word == "minus:")
            {
                word = ReadWord();
                // A numeric word is not recognised by StrToB and yields 32, which means nothing is
                // subtracted.
                par.minus = StrToB(word);
            }
            if (word == "signed")
            {
                par.type = 1;
            }
            if (word == "name:")
            {
                par.Name = "";
                word = ReadWord();
                // "#" followed by a number takes the name from Bridge.Texts. Otherwise words are
                // joined with single spaces up to "/>".
                if (word == "#")
                {
                    word = ReadWord();
                    byte ind = Convert.ToByte(word);
                    par.Name = Bridge.Texts[ind];

                }
                else
                {
                    if (word != "/>")
                    {
                        par.Name = word;
                    }
                    word = ReadWord();
                    while (word != "/>")
                    {
                        par.Name += " ";
                        par.Name += word;
                        word = ReadWord();
                    }
                }
            }
            if (word == "fraction:")
            {
                word = ReadWord();
                par.times = Convert.ToByte(word);
                word = ReadWord();
                par.divide = Convert.ToByte(word);
            }
            if (word == "MIN:")
            {
                word = ReadWord();
                par.MIN = Convert.ToInt16(word);
            }
            if (word == "MAX:")
            {
                word = ReadWord();
                par.MAX = Convert.ToInt16(word);
            }
            if (word == "if")
            {
                // Each "if" takes the next of the MaxConds slots. An eleventh "if" in one entry
                // runs past the array.
                par.CondCnt++;
                word = ReadWord();
                par.cond[par.CondCnt - 1].cond = Cond(word);
                //Если условие побитного сравнения
                if (par.cond[par.CondCnt - 1].cond == 3)
                {
                    word = ReadWord();
                    par.cond[par.CondCnt - 1].value = StrToB(word);
                    word = ReadWord();
                    par.cond[par.CondCnt - 1].value2 = Convert.ToInt16(word);
                }
                //Если условие алгоритма
                else if (par.cond[par.CondCnt - 1].cond == 4)
                {
                    word = ReadWord();
                    par.cond[par.CondCnt - 1].value = Convert.ToInt16(word);
                    word = ReadWord();
                    par.cond[par.CondCnt - 1].value2 = Convert.ToInt16(word);                    
                }
                else
                {
                    word = ReadWord();
                    par.cond[par.CondCnt - 1].value = Convert.ToInt16(word);
                }
                // After the operands, an optional D, B or X picks decimal, binary or hex for the
                // HAPPEN flag. For example, "B 10000001" gives 129: bit 0 (replace text) and bit 7
                // (hide). When no radix letter follows, the word read here is still tested by the
                // colour, name and text branches below.
                word = ReadWord();
                if (word == "D")
                {
                    word = ReadWord();
                    par.cond[par.CondCnt - 1].happen.flag = ConvertDXB(word, 0);
                }
                if (word == "B")
                {
                    word = ReadWord();
                    par.cond[par.CondCnt - 1].happen.flag = ConvertDXB(word, 1);
                }
                if (word == "X")
                {
                    word = ReadWord();
                    par.cond[par.CondCnt - 1].happen.flag = ConvertDXB(word, 2);
                }
            }
            // Colour, name and text entries belong to the most recent "if". One that comes before
            // any "if" indexes slot -1 and throws.
            if (word == "bkgcolor:")
            {
                word = ReadWord();
                byte rad = 0;
                if (word == "D")
                {
                    rad = 0;
                }
                if (word == "B")
                {
                    rad = 1;
                }
                if (word == "X")
                {
                    rad = 2;
                }
                word = ReadWord();
                par.cond[par.CondCnt - 1].happen.argb[0].alpha = ConvertDXB(word, rad);
                word = ReadWord();
                par.cond[par.CondCnt - 1].happen.argb[0].red = ConvertDXB(word, rad);
                word = ReadWord();
                par.cond[par.CondCnt - 1].happen.argb[0].green = ConvertDXB(word, rad);
                word = ReadWord();
                par.cond[par.CondCnt - 1].happen.argb[0].blue = ConvertDXB(word, rad);
            }
            if (word == "txtcolor:")
            {
                word = ReadWord();
                byte rad = 0;
                if (word == "D")
                {
                    rad = 0;
                }
                if (word == "B")
                {
                    rad = 1;
                }
                if (word == "X")
                {
                    rad = 2;
                }
                word = ReadWord();
                par.cond[par.CondCnt - 1].happen.argb[1].alpha = ConvertDXB(word, rad);
                word = ReadWord();
                par.cond[par.CondCnt - 1].happen.argb[1].red = ConvertDXB(word, rad);
                word = ReadWord();
                par.cond[par.CondCnt - 1].happen.argb[1].green = ConvertDXB(word, rad);
                word = ReadWord();
                par.cond[par.CondCnt - 1].happen.argb[1].blue = ConvertDXB(word, rad);
            }
            // Same "#" or "/>"-terminated form as "name:", but it fills the condition's
            // replacement caption.
            if (word == "change_name:")
            {
                par.cond[par.CondCnt - 1].happen.name = "";
                word = ReadWord();
                if (word == "#")
                {
                    word = ReadWord();
                    byte ind = Convert.ToByte(word);
                    par.cond[par.CondCnt - 1].happen.name = Bridge.Texts[ind];

                }
                else
                {
                    if (word != "/>")
                    {
                        par.cond[par.CondCnt - 1].happen.name = word;
                    }
                    word = ReadWord();
                    while (word != "/>")
                    {
                        par.cond[par.CondCnt - 1].happen.name += " ";
                        par.cond[par.CondCnt - 1].happen.name += word;
                        word = ReadWord();
                    }
                }
            }
            if (word == "text:")
            {
                par.cond[par.CondCnt - 1].happen.str = "";
                word = ReadWord();
                if (word == "#")
                {
                    word = ReadWord();
                    byte ind = Convert.ToByte(word);
                    par.cond[par.CondCnt - 1].happen.str = Bridge.Texts[ind];

                }
                else
                {
                    if (word != "/>")
                    {
                        par.cond[par.CondCnt - 1].happen.str = word;
                    }
                    word = ReadWord();
                    while (word != "/>")
                    {
                        par.cond[par.CondCnt - 1].happen.str += " ";
                        par.cond[par.CondCnt - 1].happen.str += word;
                        word = ReadWord();
                    }
                }
            }
            // Reads the next keyword; "end" or end of file stops the loop.
            word = ReadWord();
        }
    }

    //Функция конвертации бита
    private byte Convertflag(string word)
    {
        // A number is used as the bit directly. Otherwise the name is looked up: each pair of
        // names shares one bit number, one name for cell 22 and one for cell 30. An unknown name
        // gives bit 0.
        byte outp = 0;
        try
        {
            outp = Convert.ToByte(word);
        }
        catch
        {
            if (word == "P_BLH" || word == "P_TAS")
            {
                return 0;
            }
            if (word == "P_BLV" || word == "P_LETO")
            {
                return 1;
            }
            if (word == "P_KH" || word == "P_TKS")
            {
                return 2;
            }
            if (word == "P_PC" || word == "TUV")
            {
                return 3;
            }
            if (word == "P_KV" || word == "PT")
            {
                return 4;
            }
            if (word == "P_PRM" || word == "Re1")
            {
                return 5;
            }
            if (word == "TM" || word == "Re2")
            {
                return 6;
            }
            if (word == "rez" || word == "Re3")
            {
                return 7;
            }
        }
        return outp;
    }

    //Функция конвертации десятичного/бинарного/шестнадцатеричного представления цвета в байт
    private byte ConvertDXB(string word, byte which)
    {
        switch (which)
        {
            case 0:
                {
                    // Decimal; Convert.ToByte throws for values above 255 or text that is not a
                    // number.
                    return Convert.ToByte(word);
                }
            case 1:
                {
                    byte cnt;
                    byte ret = 0;
                    for (cnt = 0; cnt < word.Length; cnt++)
                    {
                        // Binary: each character adds (char - '0') after doubling, so "101" gives
                        // 5. Byte arithmetic keeps only the low 8 bits.
                        ret *= 2;
                        ret += (byte)(word[cnt] - 48);
                    }
                    return ret;
                }
            case 2:
                {
                    byte cnt;
                    byte ret = 0;
                    // Walks the characters from first to last, multiplying by 16 at each step:
                    // "1a" gives 1*16 + 10 = 26. Only lowercase a-f count as digits; any other
                    // character is skipped, but the value is still shifted for it.
                    for (cnt = 1; word.Length - cnt >= 0; cnt++)
                    {
                        ret *= 16;
                        if ((byte)(word[cnt - 1] - 48) < 10
                            && (byte)(word[cnt - 1] - 48) >= 0)
                        {
                            ret += (byte)(word[cnt - 1] - 48);
                        }
                        else if ((byte)(word[cnt - 1] - 97) < 6
                            && (byte)(word[cnt - 1] - 97) >= 0)
                        {
                            ret += (byte)(10 + (word[cnt - 1] - 97));
                        }
                    }
                    return ret;
                }
        }
        // Any radix code other than 0, 1 or 2 yields 255.
        return 255;
    }

    //Функция конвертации типа условия в байт
    private byte Cond(string word)
    {
        // Maps the operator word to the codes that CONDITION.Condition switches on. Any other word
        // gives 255, and such a condition never fires.
        if (word == "=")
        {
            return 0;
        }
        if (word == "<")
        {
            return 1;
        }
        if (word == ">")
        {
            return 2;
        }
        if (word == "==")
        {
            return 3;
        }
        if (word == "algoritmus")
        {
            return 4;
        }
        return 255;
    }

    //Конвертация значения в ассемблерные значения
    private byte StrToB(string word)
    {
        // Maps protocol field names to cell numbers 0–31, and flag names to codes 32–47 that
        // encode a bit of cell 30 (32–39) or cell 22 (40–47).
        if (word == "HEAD")
        {
            return 0;
        }
        if (word == "HEAD2")
        {
            return 1;
        }
        if (word == "ADDR")
        {
            return 2;
        }
        if (word == "CMND")
        {
            return 3;
        }
        if (word == "TAS")
        {
            return 4;
        }
        if (word == "TKS")
        {
            return 5;
        }
        if (word == "TVS")
        {
            return 6;
        }
        if (word == "TVP")
        {
            return 7;
        }
        if (word == "TTS")
        {
            return 8;
        }
        if (word == "TTL")
        {
            return 9;
        }
        if (word == "TTC")
        {
            return 10;
        }
        if (word == "SERVO")
        {
            return 11;
        }
        if (word == "TMIN")
        {
            return 12;
        }
        if (word == "TMAX")
        {
            return 13;
        }
        if (word == "KMAX")
        {
            return 14;
        }
        if (word == "TVC")
        {
            return 15;
        }
        if (word == "NPL1")
        {
            return 16;
        }
        if (word == "NPL")
        {
            return 17;
        }
        if (word == "NPD")
        {
            return 18;
        }
        if (word == "NPVP")
        {
            return 19;
        }
        if (word == "NTC")
        {
            return 20;
        }
        if (word == "POC_L")
        {
            return 21;
        }
        if (word == "PRIZN")
        {
            return 22;
        }
        if (word == "POC_VP")
        {
            return 23;
        }
        if (word == "CAS")
        {
            return 24;
        }
        if (word == "CASN")
        {
            return 25;
        }
        if (word == "DOB")
        {
            return 26;
        }
        if (word == "DOBN")
        {
            return 27;
        }
        if (word == "SW1")
        {
            return 28;
        }
        if (word == "SW2")
        {
            return 29;
        }
        if (word == "PRIZN3")
        {
            return 30;
        }
        if (word == "CRC")
        {
            return 31;
        }
        if (word == "P_TAS")
        {
            return 32;
        }
        if (word == "P_LETO")
        {
            return 33;
        }
        if (word == "P_TKS")
        {
            return 34;
        }
        if (word == "P_TUV")
        {
            return 35;
        }
        if (word == "P_PT")
        {
            return 36;
        }
        if (word == "P_Re1")
        {
            return 37;
        }
        if (word == "P_Re2")
        {
            return 38;
        }
        if (word == "P_Re3")
        {
            return 39;
        }
        if (word == "P_BLH")
        {
            return 40;
        }
        if (word == "P_BLV")
        {
            return 41;
        }
        if (word == "P_KH")
        {
            return 42;
        }
        if (word == "P_PC")
        {
            return 43;
        }
        if (word == "P_KV")
        {
            return 44;
        }
        if (word == "P_PRM")
        {
            return 45;
        }
        if (word == "TM")
        {
            return 46;
        }
        if (word == "rez")
        {
            return 47;
        }
        // An unknown word gives 32. For "minus:" that means no subtraction; for "byte:" it means
        // cell 30, bit 0.
        return 32;
    }
    //Поиск строчки с заданием страницы
    private bool GetBlock(byte SW2, byte SW1)
    {
        // The header line must match exactly: SW2 3 and SW1 12 look for the line "3 12".
        string pattern = SW2.ToString();
        pattern += " ";
        pattern += SW1.ToString();
        string line;
        do
        {
            line = str.ReadLine();
        }
        while (pattern != line && !this.str.EndOfStream);
        // The result depends on the end of stream and not on the match itself, so a header on the
        // file's last line also returns false.
        if (str.EndOfStream)
        {
            return false;
        }
        return true;
    }

    //Чтение слова
    private string ReadWord()
    {
        char[] bbuf = new char[1];
        string bstr = "";
        // Skips spaces, line feeds, tabs and carriage returns (13), one character at a time.
        while ((this.str.Peek() == ' ' || this.str.Peek() == '\n' || this.str.Peek() == '\t' || this.str.Peek() == 13) && !this.str.EndOfStream)
        {
            this.str.Read(bbuf, 0, 1);
        }
        while (this.str.Peek() != ' ' && this.str.Peek() != '\n' && this.str.Peek() != '\t' && this.str.Peek() != 13 && !this.str.EndOfStream)
        {
            this.str.Read(bbuf, 0, 1);
            bstr += bbuf[0].ToString();
        }
        // A word ends at the next whitespace character or at end of stream. At end of stream the
        // result is "".
        return bstr;
    }
}
