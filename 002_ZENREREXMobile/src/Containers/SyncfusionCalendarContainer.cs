/*
 * Shows the calendar of a user, a group or a resource, either in a Syncfusion SfSchedule (day,
 * week or month view) or in a CalendarList, with tabs to switch between them. RefreshSchedule
 * reads the schedule's visible dates and calls GetEvents. GetEvents loads appointments, reminders
 * and tasks through LoadData for a window reaching three months either side of what is visible,
 * then wraps the matching entries as ScheduleAppointment objects, which ScheduleAppointmentView
 * draws. The cached visible range in firstVisibleDate/lastVisibleDate skips refreshes that would
 * change nothing, so every caller that needs a redraw first resets it to MinValue/MaxValue.
 * Changes made elsewhere arrive through static Refreshs events that patch each container's cached
 * lists and list view in place, while setting toggles and owner changes go through ReloadData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using ZENREREX.Core;
using ZENREREX.Core.UI;
using static ZENREREX.Core.Network;
using ZENREREX.Mobile;
using ZENREREX.Mobile.Elements;
using ZENREREX.Mobile.Lists;
using ZENREREX.Mobile.Server;
using ServiceStack;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Com.Syncfusion.Schedule;
using Com.Syncfusion.Schedule.Enums;
using Java.Util;
using Color = ZENREREX.Core.UI.Color;
using Exception = System.Exception;

namespace ZENREREX.Mobile.Containers
{
  public class SyncfusionCalendarContainer: TabbedElementListContainer<CalendarList>
  {
    #region Subclasses
  
    /// <summary>
    /// The order of these values matches the tab order when both the week and month views are
    /// enabled; OnSelectedTabIndexChanged and UpdateSelectedTabIndex translate between tab index
    /// and mode.
    /// </summary>
    public enum Modes
    {
      Day,
      Week,
      Month,
      List
    }

    /// <summary>
    /// Custom Android view that the schedule shows for one appointment block. It draws a coloured
    /// box, borders that open toward continuation pieces, an optional travel-time gradient band,
    /// arrow and status icons, and the subject text ellipsized to fit.
    /// </summary>
    public class ScheduleAppointmentView: View
    {
      /// <summary>
      /// The icons are loaded once per process and shared by every appointment view, so drawing
      /// does not load images again.
      /// </summary>
      private static Image arrowLeftImage = Client.ImageFromName("ArrowLeft");
      private static Image arrowRightImage = Client.ImageFromName("ArrowRight");
      private static Image periodicImage = Client.ImageFromName("Periodic");
      private static Image alarmImage = Client.ImageFromName("Alarm");
      /// <summary>
      /// Pixel sizes for 1, 2, 4, 8 and 16 dip, converted once for the device density and reused by
      /// every Draw call.
      /// </summary>
      private static int dip1 = Graphics.DipToPixels(1);
      private static int dip2 = Graphics.DipToPixels(2);
      private static int dip4 = Graphics.DipToPixels(4);
      private static int dip8 = Graphics.DipToPixels(8);
      private static int dip16 = Graphics.DipToPixels(16);

      private ScheduleAppointment appointment;
      /// <summary>
      /// The library appointment instance the schedule passed in; its actual start and end can
      /// differ from the wrapped appointment when only part of a multi-day appointment is shown.
      /// </summary>
      private Com.Syncfusion.Schedule.ScheduleAppointment scheduleAppointment;
      private SfSchedule schedule;
      /// <summary>
      /// Snapshot of the visible date range taken when the view was created; Draw uses it to decide
      /// whether the appointment runs off either edge of the visible range.
      /// </summary>
      private DateTime firstVisibleDate;
      private DateTime lastVisibleDate;

      public ScheduleAppointmentView(Context context, ScheduleAppointment appointment, Com.Syncfusion.Schedule.ScheduleAppointment scheduleAppointment, SfSchedule schedule, DateTime firstVisibleDate, DateTime lastVisibleDate): base(context)
      {
        this.appointment = appointment;
        this.scheduleAppointment = scheduleAppointment;
        this.schedule = schedule;
        this.firstVisibleDate = firstVisibleDate;
        this.lastVisibleDate = lastVisibleDate;
      }

      /// <summary>
      /// Draws in a fixed order: fill, travel band, border, dashed travel separator, icons from
      /// left to right, then text. The icons and text share one clip that is saved before the icons
      /// and restored after the text. x and y stay 0, so every position is measured from the view's
      /// top-left corner.
      /// </summary>
      public override void Draw(Canvas canvas)
      {
        base.Draw(canvas);

        var p = new Paint();
        var rect = new Rect(0, 0, canvas.Width, canvas.Height);

        var x = 0f;
        var y = 0f;
        // pad is 8 dip; hpad (4 dip) is the horizontal text and icon inset, and padW (4 dip) sets
        // the vertical offsets: half of it above the icons, all of it above the text.
        var pad = (float)dip8;
        var hpad = pad / 2;
        var padW = (float)dip4;

        // The finally block disposes the Paint object even if a drawing call throws.
        try
        {
          var color = appointment.Color;
          p.Color = color;
          canvas.DrawRect(rect, p);

          // If the shown instance starts or ends at a different time than the wrapped appointment,
          // this block is a continuation piece. The top or bottom border is then left out so the
          // pieces read as one, and the travel band is suppressed at a continued start.
          var startsBefore = scheduleAppointment.ActualStartTime.ToDateTime() != appointment.ActualStartTime.ToDateTime();
          var endsAfter = scheduleAppointment.ActualEndTime.ToDateTime() != appointment.ActualEndTime.ToDateTime();

          bool hasTravelTimeIndicator;

          // A travel band needs a non-zero travel time, a timed (not all-day) appointment, a piece
          // that holds the real start, and a start that is not exactly midnight.
          if (appointment.TravelTime != TimeSpan.Zero && !appointment.AllDay && !startsBefore && !(appointment.StartTime.Hour == 0 && appointment.StartTime.Minute == 0))
          {
            hasTravelTimeIndicator = true;
          }
          else
          {
            hasTravelTimeIndicator = false;
          }

          Height travelTimeIndicatorHeight;

          if (hasTravelTimeIndicator)
          {
            // Converts minutes to pixels using the schedule's slot size. Example:
            // TimeIntervalHeight 120 px, TimeInterval 60 minutes and 30 minutes of travel gives
            // 120 / 60 * 30 = 60 px, then 2 dip less so the band stops just short of the dashed
            // line.
            travelTimeIndicatorHeight = (Height)(int)(schedule.TimeIntervalHeight / schedule.TimeInterval * appointment.TravelTime.TotalMinutes);
            if ((int)travelTimeIndicatorHeight > 0)
            {
              travelTimeIndicatorHeight = (Height)((int)travelTimeIndicatorHeight - dip2);
            }
          }
          else
          {
            travelTimeIndicatorHeight = (Height)0;
          }

          // With y and rect.Top both 0, this test is simply a positive band height. The band fades
          // vertically from the element background colour at the top into the appointment colour,
          // and the shader is cleared afterwards so later fills are solid.
          if (hasTravelTimeIndicator && (int)travelTimeIndicatorHeight - y + rect.Top > 0)
          {
            p.SetShader(new LinearGradient(0, y, 0, y + (int)travelTimeIndicatorHeight, Element.ColorBackground, appointment.Color, Shader.TileMode.Clamp));
            canvas.DrawRect(new Rect(rect.Left, (int)y, rect.Right, (int)y + (int)travelTimeIndicatorHeight), p);
            p.SetShader(null);
          }

          // The border uses a darker shade of the fill. The left and right edges are always drawn,
          // while the top and bottom edges depend on whether this piece holds the real start and
          // end.
          p.Color = Color.GetDarkerColor(appointment.Color);
          if (!startsBefore)
          {
            canvas.DrawLine(rect.Left, rect.Top, rect.Right - 1, rect.Top, p);
          }
          canvas.DrawLine(rect.Left, rect.Top, rect.Left, rect.Bottom - 1, p);
          canvas.DrawLine(rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1, p);
          if (!endsAfter)
          {
            canvas.DrawLine(rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1, p);
          }

          // A 1-on/1-off dashed line marks where the travel time ends and the appointment itself
          // begins.
          if (hasTravelTimeIndicator && (int)travelTimeIndicatorHeight - y + rect.Top > 0)
          {
            p.SetPathEffect(new DashPathEffect(new float[] { 1, 1 }, 0));
            canvas.DrawLine(rect.Left, rect.Top + (int)travelTimeIndicatorHeight + y - rect.Top, rect.Right, rect.Top + (int)travelTimeIndicatorHeight + y - rect.Top, p);
            p.SetPathEffect(null);
          }


          // imagesWidth grows by 16 dip for each icon drawn, plus a small gap before each icon
          // after the first. The total is later turned into leading spaces so the text starts to
          // the right of the icons.
          var imagesWidth = 0f;
          var spaceBeforeImageNeeded = false;
          // Keeps icons and text inside the block; this Save is matched by the Restore after the
          // text has been drawn.
          canvas.Save();
          canvas.ClipRect(rect);

          // Arrows and status icons are drawn only for server build 160 and above. Dates in year
          // 1900 or earlier are treated as unset. The left arrow marks an appointment that starts
          // before the first visible date or a piece continued from a previous day.
          if (Client.ServerBuild >= 160)
          {
            if (appointment.StartDate.Year > 1900)
            {
              if (appointment.StartDate.Date < firstVisibleDate.Date || startsBefore)
              {
                canvas.DrawBitmap(arrowLeftImage, new Rect(0, 0, (int)arrowLeftImage.Width, (int)arrowLeftImage.Height), new Rect((int)(x + hpad + imagesWidth), (int)(y + padW / 2 + (int)travelTimeIndicatorHeight), (int)(x + hpad + imagesWidth + dip16), (int)(y + padW / 2 + (int)travelTimeIndicatorHeight + dip16)), null);
                spaceBeforeImageNeeded = true;
                imagesWidth += dip16;
              }
            }
          }

          // xright is the width kept free at the right edge for the right arrow, 16 dip plus hpad
          // when the arrow is drawn and 0 otherwise, and it is taken off the text width later.
          float xright;

          if (Client.ServerBuild >= 160)
          {
            if (appointment.EndDate.Year > 1900)
            {
              if (appointment.EndDate.Date > lastVisibleDate.Date || endsAfter)
              {
                // The right arrow is placed against the right edge, 16 dip wide and inset by 4 dip
                // minus 1 dip, at the same vertical offset as the left-hand icons.
                canvas.DrawBitmap(arrowRightImage, new Rect(0, 0, (int)arrowRightImage.Width, (int)arrowRightImage.Height), new Rect(rect.Right - (dip16 + dip4 - dip1), (int)(y + padW / 2 + (int)travelTimeIndicatorHeight), rect.Right - (dip16 + dip4 - dip1) + dip16, (int)(y + padW / 2 + (int)travelTimeIndicatorHeight + dip16)), null);
                xright = dip16 + hpad;
              }
              else
              {
                xright = (float)0;
              }
            }
            else
            {
              xright = 0;
            }
          }
          else
          {
            xright = (float)0;
          }

          // The item's own image follows the left arrow, with a gap of hpad if something was drawn
          // before it; every icon is drawn into a 16 by 16 dip square.
          if (appointment.Image != null)
          {
            if (spaceBeforeImageNeeded)
            {
              imagesWidth += hpad;
            }

            canvas.DrawBitmap(appointment.Image, new Rect(0, 0, (int)appointment.Image.Width, (int)appointment.Image.Height), new Rect((int)(x + hpad + imagesWidth), (int)(y + padW / 2 + (int)travelTimeIndicatorHeight), (int)(x + hpad + imagesWidth + dip16), (int)(y + padW / 2 + (int)travelTimeIndicatorHeight + dip16)), null);
            spaceBeforeImageNeeded = true;
            imagesWidth += dip16;
          }

          // The recurrence icon comes next, again only for server build 160 and above, after a gap
          // of hpad if an earlier icon was drawn.
          if (appointment.IsRecurring && Client.ServerBuild >= 160)
          {
            if (spaceBeforeImageNeeded)
            {
              imagesWidth += hpad;
            }

            canvas.DrawBitmap(periodicImage, new Rect(0, 0, (int)periodicImage.Width, (int)periodicImage.Height), new Rect((int)(x + hpad + imagesWidth), (int)(y + padW / 2 + (int)travelTimeIndicatorHeight), (int)(x + hpad + imagesWidth + dip16), (int)(y + padW / 2 + (int)travelTimeIndicatorHeight + dip16)), null);
            spaceBeforeImageNeeded = true;
            imagesWidth += dip16;
          }

          // The alarm icon comes last. Its gap uses dip4, which has the same value as hpad.
          if (appointment.HasAlarm && Client.ServerBuild >= 160)
          {
            if (spaceBeforeImageNeeded)
            {
              imagesWidth += dip4;
            }

            canvas.DrawBitmap(alarmImage, new Rect(0, 0, (int)alarmImage.Width, (int)alarmImage.Height), new Rect((int)(x + hpad + imagesWidth), (int)(y + padW / 2 + (int)travelTimeIndicatorHeight), (int)(x + hpad + imagesWidth + dip16), (int)(y + padW / 2 + (int)travelTimeIndicatorHeight + dip16)), null);
            spaceBeforeImageNeeded = true;
            imagesWidth += dip16;
          }

          // The text paint is disposed by the using block; fill style, foreground colour and the
          // smaller font size converted from sp to pixels apply to both the subject and the
          // travel-time text.
          using (var textPaint = new TextPaint(PaintFlags.AntiAlias | PaintFlags.LinearText))
          {
            var fsize = (float)FontSizes.Smaller;
            var tcolor = Element.ColorForeground;
            textPaint.SetStyle(Paint.Style.Fill);
            textPaint.Color = tcolor;
            textPaint.TextSize = Graphics.SpToPixels(fsize);

            // Measuring "a a" minus "aa" gives the pixel width of one space in this paint. Layouts
            // can then indent by a count of spaces rather than a pixel offset.
            var textWidth = textPaint.MeasureText("aa");
            var spaceWidth = textPaint.MeasureText("a a");
            var spaceAdjustFactor = (spaceWidth - textWidth);

            if (appointment.Text != null)
            {
              var realText = appointment.Text;
              if (imagesWidth > 0)
              {
                // Spaces needed to clear the icons, plus two extra. Example: 40 px of icons and a
                // 5 px space gives 40 / 5 + 2 = 10 leading spaces.
                var spaces = (int)((Convert.ToDouble(imagesWidth) / spaceAdjustFactor) + 1 + 1);
                if (spaces > 0)
                {
                  realText = new string(' ', spaces) + realText;
                }
              }

              if (rect.Right - x - hpad * 2 > 0)
              {

                // ch is the height left below the travel band after padding; cw is the width left
                // after horizontal padding and any reserved right-arrow space.
                var ch = (int)(rect.Bottom - y - padW * 2 - (int)travelTimeIndicatorHeight);
                var cw = (int)(rect.Right - x - hpad * 2 - xright);

                if (cw > 0)
                {
                  StaticLayout sl = new StaticLayout(realText, textPaint, cw, Android.Text.Layout.Alignment.AlignNormal, 1f, 0f, false);
                  // Lays the text out once at the full width to find the height of one line; if
                  // even one line does not fit in ch, no subject text is drawn.
                  var typicalHeight = sl.Height / sl.LineCount;

                  if (ch >= typicalHeight)
                  {
                    // Starts from as many lines as fit. Example: ch 50 px with 20 px lines gives 2
                    // lines, and the text is then ellipsized to 2 * cw pixels of total width.
                    var lines = ch / typicalHeight;
                    if (lines <= 0)
                    {
                      lines = 1;
                    }

                    // Ellipsizes to lines * cw and lays the text out again, dropping one line each
                    // time the result is still taller than ch. The loop ends once the text fits or
                    // the line count reaches 0.
                    do
                    {
                      var txt = TextUtils.Ellipsize(realText, textPaint, lines * cw, TextUtils.TruncateAt.End);
                      if (txt != null)
                      {
                        sl = new StaticLayout(txt, textPaint, cw, Android.Text.Layout.Alignment.AlignNormal, 1f, 0f, false);
                      }

                      if (sl.Height > ch)
                      {
                        lines--;
                        if (lines <= 0)
                        {
                          break;
                        }
                      }
                    } while (sl.Height > ch);

                    // The text is drawn below the travel band, inset by hpad horizontally and padW
                    // vertically, in its own save/restore so the translation does not affect later
                    // drawing.
                    canvas.Save();
                    canvas.Translate(x + hpad, y + padW + (int)travelTimeIndicatorHeight);
                    sl.Draw(canvas);
                    canvas.Restore();
                  }
                }
              }
            }

            // With y and rect.Top both 0, the travel-time label ("<time> TravelTime" from the
            // localization table) needs a band taller than 20 px. It is fitted into the band
            // height with the same shrink-and-ellipsize loop as the subject.
            if (hasTravelTimeIndicator && (int)travelTimeIndicatorHeight - y + rect.Top > 20)
            {
              var sText = ZENREREX.Core.Text.TimeToString(appointment.TravelTime) + " " + Localization.GetString("TravelTime");
              if (rect.Right - x - hpad * 2 > 0)
              {
                var ch = (int)travelTimeIndicatorHeight;
                var cw = (int)(rect.Right - x - hpad * 2);

                StaticLayout sl = new StaticLayout(sText, textPaint, cw, Android.Text.Layout.Alignment.AlignNormal, 1f, 0f, false);
                var typicalHeight = sl.Height / sl.LineCount;

                if (ch >= typicalHeight)
                {
                  var lines = ch / typicalHeight;

                  do
                  {
                    var txt = TextUtils.Ellipsize(sText, textPaint, lines * cw, TextUtils.TruncateAt.End);
                    if (txt != null)
                    {
                      sl = new StaticLayout(txt, textPaint, cw, Android.Text.Layout.Alignment.AlignNormal, 1f, 0f, false);
                    }

                    if (sl.Height > ch)
                    {
                      lines--;
                      if (lines <= 0)
                      {
                        break;
                      }
                    }
                  } while (sl.Height > ch);

                  // This label is drawn only when at least one line survived the loop; it is
                  // clipped to the block and drawn at the top, inside the band.
                  if (lines > 0)
                  {
                    canvas.Save();
                    canvas.ClipRect(rect);
                    canvas.Translate(x + hpad, y + padW);
                    sl.Draw(canvas);
                    canvas.Restore();
                  }
                }
              }
            }
          }

          // Matches the Save taken before the icons, removing the clip.
          canvas.Restore();

        }
        finally
        {
          // Paint wraps a native Android object, so it is disposed here rather than left to the
          // garbage collector.
          if (p != null)
          {
            p.Dispose();
            p = null;
          }
        }
      }
    }
    
    /// <summary>
    /// Subclass of the library appointment that keeps the app's own values in fields and mirrors
    /// them into the base properties the schedule reads. The schedule's start and end are derived
    /// from a date plus a time of day, and the start is moved earlier by the travel time. Object
    /// holds the source appointment, reminder or task for taps and menus.
    /// </summary>
    public class ScheduleAppointment: Com.Syncfusion.Schedule.ScheduleAppointment
    {
      /// <summary>
      /// Dates default to DateTime.MinValue; UpdateStartTime and UpdateEndTime skip any date before
      /// 1900, so the base times stay unset until a real date is assigned.
      /// </summary>
      private Guid guid = Guid.Empty;
      private object _object = null;
      private string location = null;
      private TimeSpan travelTime = TimeSpan.Zero;
      private DateTime startDate = DateTime.MinValue;
      private DateTime endDate = DateTime.MinValue;
      private bool allDay = false;
      private DateTime startTime = DateTime.MinValue;
      private DateTime endTime = DateTime.MinValue;
      private string text = null;
      private string notes = null;
      private Color color = null;
      private Color indicatorColor = null;
      private Image image = null;
      private bool hasAlarm = false;
      private bool isRecurring = false;

      public Guid Guid
      {
        get { return guid; }
        set { guid = value; }
      }

      /// <summary>
      /// The source item (AppointmentBase, ReminderBase or TaskBase). Tap and long-press handlers
      /// type-test it to show the item or build its menu.
      /// </summary>
      public object Object
      {
        get { return _object; }
        set { _object = value; }
      }

      /// <summary>
      /// Hides the base Location; each setter below writes both the local field and the base
      /// property so the two stay in step.
      /// </summary>
      public string Location
      {
        get { return location; }
        set
        {
          location = value;
          base.Location = value;
        }
      }

      /// <summary>
      /// Changing the travel time moves the base start time, because the schedule's block begins
      /// when travel begins.
      /// </summary>
      public TimeSpan TravelTime
      {
        get { return travelTime; }
        set
        {
          travelTime = value;
          UpdateStartTime();
        }
      }

      public DateTime StartDate
      {
        get { return startDate; }
        set
        {
          startDate = value;
          UpdateStartTime();
        }
      }

      /// <summary>
      /// Rebuilds the base StartTime from the date part of startDate and the time of day of
      /// startTime. Timed appointments are moved earlier by the travel time, but never before
      /// midnight of the same day. It runs after every relevant setter, so intermediate values seen
      /// while the properties are filled in one by one are overwritten by the final call.
      /// </summary>
      private void UpdateStartTime()
      {
        if (startDate.Year < 1900)
        {
          return;
        }
        
        // Only the time of day of startTime is used, so StartTime can carry any date. Until
        // StartTime is set its MinValue default contributes 00:00.
        var dateTime = startDate.Date + startTime.TimeOfDay;
        if (travelTime.TotalMinutes > 0 && !allDay)
        {
          // Example: a start of 09:00 with 30 minutes of travel gives 08:30. A start of 00:20 with
          // 30 minutes would fall on the previous day, so the start is clamped to 00:00 of the
          // same day.
          var minusTravelTime = dateTime.AddMinutes(-travelTime.TotalMinutes);
          if (minusTravelTime.Date < dateTime.Date)
          {
            dateTime = dateTime.Date;
          }
          else
          {
            dateTime = minusTravelTime;
          }
        }

        // The library works with Java Calendar values, so the DateTime is converted before it is
        // stored on the base appointment.
        base.StartTime = dateTime.ToCalendar();
      }

      public DateTime EndDate
      {
        get { return endDate; }
        set
        {
          endDate = value;
          UpdateEndTime();
        }
      }

      /// <summary>
      /// Builds the base EndTime from the date part of endDate and the time of day of endTime;
      /// travel time does not affect the end.
      /// </summary>
      private void UpdateEndTime()
      {
        if (endDate.Year < 1900)
        {
          return;
        }

        var dateTime = endDate.Date + endTime.TimeOfDay;
        base.EndTime = dateTime.ToCalendar();
      }

      /// <summary>
      /// Setting AllDay affects both ends, because an all-day appointment ignores the travel offset
      /// in UpdateStartTime.
      /// </summary>
      public bool AllDay
      {
        get { return allDay; }
        set
        {
          allDay = value;
          base.IsAllDay = allDay;
          UpdateStartTime();
          UpdateEndTime();
        }
      }

      public DateTime StartTime
      {
        get { return startTime; }
        set
        {
          startTime = value;
          UpdateStartTime();
        }
      }

      /// <summary>
      /// Normalizes the end before it is mirrored. The comparison uses the startTime field, so
      /// StartTime must be set before EndTime, as GetEvents does.
      /// </summary>
      public DateTime EndTime
      {
        get { return endTime; }
        set
        {
          endTime = value;
          // An end before the start becomes start plus 30 minutes. Example: start 14:00 and end
          // 13:00 become 14:30.
          if (endTime < startTime)
          {
            endTime = startTime.AddMinutes(30);
          }

          // A start and end both at exactly midnight are read as a whole-day span, so the end
          // moves to 23:59:59. Only the time of day reaches the base, so a reminder on March 3
          // then ends at 23:59:59 on March 3.
          if (startTime.Hour == 0 && startTime.Minute == 0 && endTime.Hour == 0 && endTime.Minute == 0)
          {
            endTime = endTime.AddHours(23).AddMinutes(59).AddSeconds(59);
          }

          UpdateEndTime();
        }
      }

      public string Text
      {
        get { return text; }
        set
        {
          text = value;
          base.Subject = text;
        }
      }

      public string Notes
      {
        get { return notes; }
        set
        {
          notes = value;
          base.Notes = notes;
        }
      }

      public Color Color
      {
        get { return color; }
        set
        {
          color = value;
          base.Color = color;
        }
      }

      /// <summary>
      /// Falls back to the main colour when no separate indicator colour was set.
      /// </summary>
      public Color IndicatorColor
      {
        get { return indicatorColor != null ? indicatorColor : color; }
        set { indicatorColor = value; }
      }

      /// <summary>
      /// Image, HasAlarm and IsRecurring are kept only here and are not mirrored to the base;
      /// ScheduleAppointmentView reads them when drawing icons.
      /// </summary>
      public Image Image
      {
        get { return image; }
        set { image = value; }
      }

      public bool HasAlarm
      {
        get { return hasAlarm; }
        set { hasAlarm = value; }
      }

      public bool IsRecurring
      {
        get { return isRecurring; }
        set { isRecurring = value; }
      }
    }
    
    #endregion

    #region Fields / Constructors
  
    /// <summary>
    /// Exactly one of userOrGroup and resource is set at a time; the setters clear the other one.
    /// LoadData uses whichever is set as the owner of the request.
    /// </summary>
    private UserBase userOrGroup = null;
    private AppointmentsResource resource = null;
    private Modes mode;
    private bool hasWeekView;
    private bool hasMonthView;
    private SfSchedule schedule;
    /// <summary>
    /// Dirty flags for lazy loading. ReloadData reloads only the view being shown and sets the flag
    /// of the other one, and UpdateControls clears the flag and reloads when that view is next
    /// shown.
    /// </summary>
    private bool scheduleNeedsLoad = false;
    private bool listNeedsLoad = true;
    /// <summary>
    /// Date range last passed to GetEvents by RefreshSchedule. MinValue/MaxValue is a sentinel that
    /// never equals a real range, so resetting to it forces the next refresh to rebuild the items.
    /// </summary>
    private DateTime firstVisibleDate = DateTime.MinValue;
    private DateTime lastVisibleDate = DateTime.MaxValue;
    /// <summary>
    /// Data cached by LoadData for the window loadedFrom to loadedUntil. The Refreshs handlers
    /// patch these lists in place, and GetEvents filters them to the visible dates.
    /// </summary>
    protected List<AppointmentBase> appointments;
    protected List<ReminderBase> reminders;
    protected List<TaskBase> tasks;
    protected DateTime loadedFrom = DateTime.MinValue;
    protected DateTime loadedUntil = DateTime.MinValue;
    /// <summary>
    /// Display toggles. Each is stored in Settings when changed and sent to the server as request
    /// filters; showTasks and showReminders also gate the Refreshs handlers.
    /// </summary>
    protected bool showDoneAppointments;
    protected bool showReminders = true;
    protected bool showBirthdays = true;
    protected bool showTasks;
    
    /// <summary>
    /// Without arguments the calendar shows the currently signed-in user.
    /// </summary>
    public SyncfusionCalendarContainer()
      : this((UserBase) Client.User)
    {
    }

    public SyncfusionCalendarContainer(UserBase userOrGroup)
      : this(userOrGroup, null)
    {
    }

    public SyncfusionCalendarContainer(AppointmentsResource resource)
      : this(null, resource)
    {
    }

    /// <summary>
    /// Reminders, birthdays and tasks follow the saved settings only for server build 138 and
    /// above; older servers get them switched off. The view flags are set first so Tabs is correct
    /// as soon as the base class asks for it.
    /// </summary>
    private SyncfusionCalendarContainer(UserBase userOrGroup, AppointmentsResource resource)
    {
      UpdateAvailableViews();
      
      showDoneAppointments = Settings.CalendarShowDoneAppointments;
      if (Client.ServerBuild >= 138)
      {
        showReminders = Settings.CalendarShowReminders;
        showBirthdays = Settings.CalendarShowBirthdays;
        showTasks = Settings.CalendarShowTasks;
      }
      else
      {
        showReminders = false;
        showBirthdays = false;
        showTasks = false;
      }

      this.userOrGroup = userOrGroup;
      this.resource = resource;

      this.Title = Localization.GetString("Appointments");
    }
    
    /// <summary>
    /// The schedule is detached and disposed on the UI thread, then the field is cleared.
    /// RefreshSchedule and its UI-thread callback check for null, so late refreshes do nothing.
    /// </summary>
    public override void Closed()
    {
      base.Closed();

      if (schedule != null)
      {
        App.RunOnUIThread(() =>
        {
          if (schedule.Parent is ViewGroup)
          {
            (schedule.Parent as ViewGroup).RemoveView(schedule);
          }
          schedule.Dispose();
          schedule = null;
        });
      }
    }
    
    #endregion
    
    #region Public methods / properties

    /// <summary>
    /// The setter starts SetUserOrGroup without awaiting it, so the reload may still be running
    /// when the setter returns.
    /// </summary>
    public UserBase UserOrGroup
    {
      get { return userOrGroup; }
      set { SetUserOrGroup(value); }
    }
    
    /// <summary>
    /// A no-op when the same object is set again; otherwise the resource is cleared and the view
    /// being shown reloads for the new owner.
    /// </summary>
    private async System.Threading.Tasks.Task SetUserOrGroup(UserBase ub)
    {
      if (userOrGroup == ub)
      {
        return;
      }
      
      userOrGroup = ub;
      resource = null;
      
      await ReloadData();
    }
    
    /// <summary>
    /// Same pattern as UserOrGroup: setting a resource clears the user or group and triggers
    /// ReloadData.
    /// </summary>
    public AppointmentsResource Resource
    {
      get { return resource; }
      set { SetResource(value); }
    }
    
    private async System.Threading.Tasks.Task SetResource(AppointmentsResource r)
    {
      if (resource == r)
      {
        return;
      }
      
      resource = r;
      userOrGroup = null;
      
      await ReloadData();
    }
    
    /// <summary>
    /// The setter starts SetMode without awaiting it; the mode field changes straight away, but the
    /// view swap and any reload finish later.
    /// </summary>
    public Modes Mode
    {
      get { return mode; }
      set { SetMode(value); }
    }

    /// <summary>
    /// Week and month requests fall back to Day when that view is unavailable. Setting the current
    /// mode again does nothing, so no extra view swap or reload happens.
    /// </summary>
    private async System.Threading.Tasks.Task SetMode(Modes mode)
    {
      if (mode == Modes.Week && !hasWeekView)
      {
        mode = Modes.Day;
      }

      if (mode == Modes.Month && !hasMonthView)
      {
        mode = Modes.Day;
      }

      if (this.mode == mode)
      {
        return;
      }
      this.mode = mode;

      UpdateControls();
    }

    /// <summary>
    /// Syncs the selected tab with the mode, makes the schedule or the list the only child of the
    /// content view, sets the schedule's view type, and loads the newly shown view if its dirty
    /// flag is set.
    /// </summary>
    private async System.Threading.Tasks.Task UpdateControls()
    {
      UpdateSelectedTabIndex();

      switch (mode)
      {
        case Modes.Day:
          App.RunOnUIThread(()=>
          {
            // The content view is rebuilt only when it does not already hold exactly the right
            // child, which avoids flicker when the mode is reapplied.
            if (clientView.ChildCount != 1 || clientView.GetChildAt(0) != schedule)
            {
              if (clientView.ChildCount > 0)
              {
                clientView.RemoveAllViews();
              }

              // -1 for width and height is Android's MATCH_PARENT, so the schedule fills the
              // content area.
              clientView.AddView(schedule, -1, -1);
            }
          });

          schedule.ScheduleView = ScheduleView.DayView;

          // The flag is cleared before the awaited reload, so a second UpdateControls while the
          // load is running does not start another one.
          if (scheduleNeedsLoad)
          {
            scheduleNeedsLoad = false;
            await ReloadSchedule();
          }
        
          break;

        case Modes.Week:
          App.RunOnUIThread(()=>
          {
            if (clientView.ChildCount != 1 || clientView.GetChildAt(0) != schedule)
            {
              if (clientView.ChildCount > 0)
              {
                clientView.RemoveAllViews();
              }

              clientView.AddView(schedule, -1, -1);
            }
          });

          schedule.ScheduleView = ScheduleView.WeekView;

          if (scheduleNeedsLoad)
          {
            scheduleNeedsLoad = false;
            await ReloadSchedule();
          }
        
          break;

        // Unlike the other cases, the month case swaps the child directly instead of posting the
        // swap to the UI thread.
        case Modes.Month:
          if (clientView.ChildCount != 1 || clientView.GetChildAt(0) != schedule)
          {
            if (clientView.ChildCount > 0)
            {
              clientView.RemoveAllViews();
            }

            clientView.AddView(schedule, -1, -1);
          }

          schedule.ScheduleView = ScheduleView.MonthView;

          if (scheduleNeedsLoad)
          {
            scheduleNeedsLoad = false;
            await ReloadSchedule();
          }
        
          break;

        // The list is loaded lazily on first display and after any ReloadData that happened while
        // the schedule was shown.
        case Modes.List:
          App.RunOnUIThread(()=>
          {
            if (clientView.ChildCount != 1 || clientView.GetChildAt(0) != list)
            {
              if (clientView.ChildCount > 0)
              {
                clientView.RemoveAllViews();
              }

              clientView.AddView(list, -1, -1);
            }
          });
          if (listNeedsLoad)
          {
            listNeedsLoad = false;
            await ReloadList();
          }
        
          break;
      }
    }
    
    /// <summary>
    /// Day and List are always present; Week and Month are added only when available. The index
    /// mapping in OnSelectedTabIndexChanged depends on this order.
    /// </summary>
    public override string[] Tabs
    {
      get
      {
        var tabs = new List<string>();
        tabs.Add(Localization.GetString("Day"));
        
        if (hasWeekView)
        {
          tabs.Add(Localization.GetString("Week"));
        }

        if (hasMonthView)
        {
          tabs.Add(Localization.GetString("Month"));
        }

        tabs.Add(Localization.GetString("List"));

        return tabs.ToArray();
      }
    }

    /// <summary>
    /// Maps a tab index to a mode given which optional views exist. Example: with no week view the
    /// tabs are Day, Month, List, so index 1 means Month and index 2 means List.
    /// </summary>
    protected override void OnSelectedTabIndexChanged()
    {
      switch (SelectedTabIndex)
      { 
        case 0: 
          Mode = Modes.Day;
          break;
        
        case 1:
          if (hasWeekView)
          {
            Mode = Modes.Week;
          }
          else if (hasMonthView)
          {
            Mode = Modes.Month;
          }
          else
          {
            Mode = Modes.List;
          }
          break;
        
        case 2:
          if (hasWeekView)
          {
            if (hasMonthView)
            {
              Mode = Modes.Month;
            }
            else
            {
              Mode = Modes.List;
            }
          }
          else
          {
            Mode = Modes.List;
          }
          break;

        case 3:
          Mode = Modes.List;
          break;
      }
    }

    /// <summary>
    /// In list mode, only the list is reloaded and the schedule is marked dirty. Otherwise the list
    /// is marked dirty and the schedule reloads at once if it exists, or is marked dirty if it has
    /// not been created yet.
    /// </summary>
    private async System.Threading.Tasks.Task ReloadData()
    {
      if (mode == Modes.List && list != null)
      {
        if (mode == Modes.List || schedule == null)
        {
          scheduleNeedsLoad = true;
        }
        listNeedsLoad = false;
        await ReloadList();
      }
      else
      {
        listNeedsLoad = true;
        if (mode != Modes.List && schedule != null)
        {
          if (mode != Modes.List || list == null)
          {
            listNeedsLoad = true;
          }
          scheduleNeedsLoad = false;
          await ReloadSchedule();
        }
        else
        {
          scheduleNeedsLoad = true;
        }
      }
    }

    /// <summary>
    /// The list fetches its own data for the current owner; it does not use the appointment cache
    /// of this container.
    /// </summary>
    private async System.Threading.Tasks.Task ReloadList()
    {
      await list.ReloadForOtherParent(userOrGroup, resource);
    }
    
    /// <summary>
    /// Reloads the last loaded window with the current owner and filters. The visible range is then
    /// reset so RefreshSchedule rebuilds the items, and GetEvents widens the load if the window
    /// does not cover the visible dates.
    /// </summary>
    private async System.Threading.Tasks.Task ReloadSchedule()
    {
      await LoadData(loadedFrom, loadedUntil);
      firstVisibleDate = DateTime.MinValue;
      lastVisibleDate = DateTime.MaxValue;
      await RefreshSchedule();
    }
    
    /// <summary>
    /// Applies theme colours to the container and, once it exists, to every schedule view style. It
    /// runs again on each schedule view change because the header text colour depends on the view
    /// type.
    /// </summary>
    protected override void UpdateColors()
    {
      base.UpdateColors();
      
      View.SetBackgroundColor(Color.Background);

      if (schedule != null)
      {
        schedule.SetBackgroundColor(Color.Background);
        
        if (schedule.HeaderStyle == null)
        {
          schedule.HeaderStyle = new HeaderStyle();
        }

        schedule.HeaderStyle.BackgroundColor = Element.ColorElevatedBackground;
        schedule.HeaderStyle.TextColor = Element.ColorElevatedForeground;

        // A new header style is built on each call. Day and month views use the elevated
        // foreground for day and date labels, other views use gray, and the current date always
        // uses the elevated foreground.
        var viewHeaderStyle = new ViewHeaderStyle();
        viewHeaderStyle.BackgroundColor = Element.ColorElevatedBackground;
        if (schedule.ScheduleView == ScheduleView.DayView || schedule.ScheduleView == ScheduleView.MonthView)
        {
          viewHeaderStyle.DateTextColor = Element.ColorElevatedForeground;
          viewHeaderStyle.DayTextColor = Element.ColorElevatedForeground;
        }
        else
        {
          viewHeaderStyle.DateTextColor = Color.ForegroundGray;
          viewHeaderStyle.DayTextColor = Color.ForegroundGray;
        }
        viewHeaderStyle.CurrentDateTextColor = Element.ColorElevatedForeground;
        viewHeaderStyle.CurrentDayTextColor = Element.ColorElevatedForeground;
        schedule.ViewHeaderStyle = viewHeaderStyle;

        var c = Element.ColorElevatedBackground;
        
        schedule.DayViewSettings.AllDayAppointmentBackgroundColor = c;
        schedule.DayViewSettings.NonWorkingHoursTimeSlotColor = Element.ColorDisabledBackground;
        schedule.DayViewSettings.NonWorkingHoursTimeSlotBorderColor = Color.Border;
        schedule.DayViewSettings.TimeSlotColor = Element.ColorBackground;
        schedule.DayViewSettings.TimeSlotBorderColor = Color.Border;
        schedule.DayViewSettings.DayLabelSettings.TimeLabelColor = Element.ColorElevatedForeground;

        schedule.WorkWeekViewSettings.AllDayAppointmentBackgroundColor = c;
        schedule.WorkWeekViewSettings.NonWorkingHoursTimeSlotColor = Element.ColorDisabledBackground;
        schedule.WorkWeekViewSettings.NonWorkingHoursTimeSlotBorderColor = Color.Border;
        schedule.WorkWeekViewSettings.TimeSlotColor = Element.ColorBackground;
        schedule.WorkWeekViewSettings.TimeSlotBorderColor = Color.Border;
        schedule.WorkWeekViewSettings.WorkWeekLabelSettings.TimeLabelColor = Element.ColorElevatedForeground;

        schedule.WeekViewSettings.AllDayAppointmentBackgroundColor = c;
        schedule.WeekViewSettings.NonWorkingHoursTimeSlotColor = Element.ColorDisabledBackground;
        schedule.WeekViewSettings.NonWorkingHoursTimeSlotBorderColor = Color.Border;
        schedule.WeekViewSettings.TimeSlotColor = Element.ColorBackground;
        schedule.WeekViewSettings.TimeSlotBorderColor = Color.Border;
        schedule.WeekViewSettings.WeekLabelSettings.TimeLabelColor = Element.ColorElevatedForeground;

        schedule.MonthViewSettings.AgendaViewStyle.BackgroundColor = Color.Background;
        schedule.MonthViewSettings.AgendaViewStyle.DateTextColor = Element.ColorElevatedForeground;
        schedule.MonthViewSettings.AgendaViewStyle.SubjectTextColor = Element.ColorForeground;
        schedule.MonthViewSettings.AgendaViewStyle.TimeTextColor = Color.ForegroundGray;
        schedule.MonthViewSettings.AgendaViewStyle.HeaderHeight = 50;
        
        schedule.MonthViewSettings.AgendaViewStyle.SubjectTextColor = Element.ColorForeground;
        schedule.MonthViewSettings.AgendaViewStyle.TimeTextColor = Color.ForegroundGray;
        
        schedule.MonthViewSettings.WeekNumberStyle.BackgroundColor = Element.ColorElevatedBackground;
        schedule.MonthViewSettings.WeekNumberStyle.TextColor = Element.ColorElevatedForeground;

        // The month cell style is created on first use. These are base colours;
        // Schedule_MonthCellLoaded overrides today's and past cells one by one.
        if (schedule.MonthCellStyle == null)
        {
          schedule.MonthCellStyle = new MonthCellStyle();
        }
        schedule.MonthCellStyle.BackgroundColor = Element.ColorBackground;
        schedule.MonthCellStyle.TextColor = Element.ColorForeground;
        schedule.MonthCellStyle.PreviousMonthBackgroundColor = Color.DisabledBackground;
        schedule.MonthCellStyle.PreviousMonthTextColor = Color.ForegroundGray;
        schedule.MonthCellStyle.NextMonthBackgroundColor = Color.DisabledBackground;
        schedule.MonthCellStyle.NextMonthTextColor = Color.ForegroundGray;
        schedule.MonthCellStyle.TodayBackgroundColor = Global.ColorBlue;
        schedule.MonthCellStyle.TodayTextColor = Element.ColorForeground;
      }
    }

    /// <summary>
    /// Per-cell month styling. Today gets a tinted background, chosen by dark mode. Past days get a
    /// second tint, slightly different for days that belong to the neighbouring months. Future days
    /// are left to MonthCellStyle.
    /// </summary>
    private void Schedule_MonthCellLoaded(object sender, MonthCellLoadedEventArgs e)
    {
      var date = e.Calendar.ToDateTime();
      if (date.Date == DateTime.Now.Date)
      {
        if (e.CellStyle == null)
        {
          e.CellStyle = new CellStyle();
        }
        e.CellStyle.TextColor = Color.Foreground;
        if (ZENREREX.Core.UI.Global.IsDarkMode)
        {
          e.CellStyle.BackgroundColor = Color.FromArgb(255, 34, 57, 102);
        }
        else
        {
          e.CellStyle.BackgroundColor = Color.FromArgb(255, 238, 238, 255);
        }
      }
      else if (date.Date < DateTime.Now.Date)
      {
        if (e.CellStyle == null)
        {
          e.CellStyle = new CellStyle();
        }
        e.CellStyle.TextColor = Color.Foreground;

        if (ZENREREX.Core.UI.Global.IsDarkMode)
        {
          // Days from the previous or next month shown in this grid get a slightly different
          // past-day tint from days of the current month.
          if (e.IsPreviousMonthDate || e.IsNextMonthDate)
          {
            e.CellStyle.BackgroundColor = Color.FromArgb(255, 33, 20, 20);
          }
          else
          {
            e.CellStyle.BackgroundColor = Color.FromArgb(255, 37, 28, 28);
          }
        }
        else
        {
          if (e.IsPreviousMonthDate || e.IsNextMonthDate)
          {
            e.CellStyle.BackgroundColor = Color.FromArgb(255, 255, 245, 245);
          }
          else
          {
            e.CellStyle.BackgroundColor = Color.FromArgb(255, 255, 238, 238);
          }
        }
      }
    }
    
    /// <summary>
    /// The schedule must exist before UpdateControls, since the day, week and month cases set its
    /// view type and add it to the content view.
    /// </summary>
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      var view = (ViewGroup) base.OnCreateView(inflater, container, savedInstanceState);

      CreateSchedule();
      UpdateControls();
      
      return view;
    }

    /// <summary>
    /// Colours are applied after the view exists, once the schedule has been created in
    /// OnCreateView.
    /// </summary>
    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
      base.OnViewCreated(view, savedInstanceState);
      UpdateColors();
    }

    /// <summary>
    /// Creates and configures the schedule once; later calls return at once while the field is set.
    /// Closed clears the field, so a schedule is created again after that.
    /// </summary>
    private void CreateSchedule()
    {
      if (this.schedule != null)
      {
        return;
      }

      schedule = new SfSchedule(this.Activity);

      schedule.FirstDayOfWeek = 2;
      schedule.Locale = new Locale(Localization.GetString("Locale"));
      schedule.TransitionMode = TransitionMode.Slide;
      schedule.ScheduleDateHeaderFormat = "MMMM yyyy";

      // Day, work-week and week views share 08:00 to 18:00 working hours and the same label
      // patterns: "d" for the date, "EEE" for the abbreviated weekday and "HH" for the 24-hour
      // hour.
      schedule.DayViewSettings.WorkStartHour = 8;
      schedule.DayViewSettings.WorkEndHour = 18;
      schedule.DayViewSettings.DayLabelSettings.DateFormat = "d";
      schedule.DayViewSettings.DayLabelSettings.DayFormat = "EEE";
      schedule.DayViewSettings.DayLabelSettings.TimeFormat = "HH";

      schedule.WorkWeekViewSettings.WorkStartHour = 8;
      schedule.WorkWeekViewSettings.WorkEndHour = 18;
      schedule.WorkWeekViewSettings.WorkWeekLabelSettings.DateFormat = "d";
      schedule.WorkWeekViewSettings.WorkWeekLabelSettings.DayFormat = "EEE";
      schedule.WorkWeekViewSettings.WorkWeekLabelSettings.TimeFormat = "HH";
      
      schedule.WeekViewSettings.WorkStartHour = 8;
      schedule.WeekViewSettings.WorkEndHour = 18;
      schedule.WeekViewSettings.WeekLabelSettings.DateFormat = "d";
      schedule.WeekViewSettings.WeekLabelSettings.DayFormat = "EEE";
      schedule.WeekViewSettings.WeekLabelSettings.TimeFormat = "HH";

      // Month view shows indicators rather than full blocks, with week numbers and an agenda area
      // below the grid for the selected day; HH:mm gives 24-hour times in the agenda.
      schedule.MonthViewSettings.AppointmentDisplayMode = AppointmentDisplayMode.Indicator;
      schedule.MonthViewSettings.ShowWeekNumber = true;
      schedule.MonthViewSettings.ShowAgendaView = true;
      schedule.MonthViewSettings.AgendaViewStyle.DateTextFormat = "dd MMMM, yyyy";
      schedule.MonthViewSettings.AgendaViewStyle.DateTextStyle = Typeface.Default;
      schedule.MonthViewSettings.AgendaViewStyle.DateTextSize = 18;
      schedule.MonthViewSettings.AgendaViewStyle.SubjectTextStyle = Typeface.Default;
      schedule.MonthViewSettings.AgendaViewStyle.SubjectTextSize = 16;
      schedule.MonthViewSettings.AgendaViewStyle.TimeTextStyle = Typeface.Default;
      schedule.MonthViewSettings.AgendaViewStyle.TimeTextSize = 13;
      schedule.MonthViewSettings.AgendaViewStyle.TimeTextFormat = "HH:mm";
      
      schedule.ShowCurrentTimeIndicator = true;
      if (ZENREREX.Core.UI.Global.IsDarkMode)
      {
        schedule.CurrentTimeIndicatorColor = Global.ColorZENREREXBlueLight;
      }
      else
      {
        schedule.CurrentTimeIndicatorColor = Global.ColorZENREREXBlueDark;
      }

      schedule.ScheduleView = ScheduleView.DayView;

      // Handlers are attached before the first refresh; AppointmentLoaded supplies the custom
      // views, and the two view-change events drive refreshes.
      schedule.ScheduleViewChanged += Schedule_ScheduleViewChanged;
      schedule.VisibleDatesChanged += Schedule_VisibleDatesChanged;
      schedule.AppointmentLoaded += Schedule_AppointmentLoaded;
      schedule.CellTapped += Schedule_CellTapped;
      schedule.CellDoubleTapped += Schedule_CellDoubleTapped;
      schedule.CellLongPressed += Schedule_CellLongPressed;
      schedule.MonthCellLoaded += Schedule_MonthCellLoaded;
      schedule.MonthInlineLoaded += Schedule_MonthInlineLoaded;
      schedule.MonthInlineAppointmentLoaded += Schedule_MonthInlineAppointmentLoaded;
      schedule.MonthInlineAppointmentTapped += Schedule_MonthInlineAppointmentTapped;
      
      // The first load runs off the UI thread. RefreshSchedule polls until the new schedule
      // reports visible dates, so starting before layout is harmless.
      ThreadPool.QueueUserWorkItem(async a =>
      {
        firstVisibleDate = DateTime.MinValue;
        lastVisibleDate = DateTime.MaxValue;
        await RefreshSchedule();
      });
    }

    /// <summary>
    /// An InvalidCastException raised while restyling is ignored so the refresh after it still
    /// runs; the reset range forces items for the new view.
    /// </summary>
    private async void Schedule_ScheduleViewChanged(object sender, ScheduleViewChangedEventArgs e)
    {
      try
      {
        UpdateColors();
      }
      catch (InvalidCastException)
      {
        
      }

      firstVisibleDate = DateTime.MinValue;
      lastVisibleDate = DateTime.MaxValue;
      await RefreshSchedule();
    }

    /// <summary>
    /// Scrolling to another period resets the cached range, so the items are rebuilt for the new
    /// dates.
    /// </summary>
    private async void Schedule_VisibleDatesChanged(object sender, VisibleDatesChangedEventArgs e)
    {
      firstVisibleDate = DateTime.MinValue;
      lastVisibleDate = DateTime.MaxValue;
      await RefreshSchedule();
    }

    /// <summary>
    /// Copies the field first so a concurrent Closed cannot null it in the middle of the method. It
    /// waits until the visible dates are ready, returns early when the range is unchanged, and
    /// otherwise builds the items and hands them to the schedule on the UI thread.
    /// </summary>
    private async System.Threading.Tasks.Task RefreshSchedule()
    {
      var schedule = this.schedule;
      if (schedule == null)
      {
        return;
      }

      // The schedule is treated as not ready until its visible-date count matches the view: 1 for
      // day, 7 for week, 5 for work week and at least 28 for month. Until then the check is
      // retried every 100 ms on a thread-pool thread.
      if (schedule.VisibleDates == null || schedule.VisibleDates.Count == 0 || (schedule.ScheduleView == ScheduleView.DayView && schedule.VisibleDates.Count != 1) || (schedule.ScheduleView == ScheduleView.WeekView && schedule.VisibleDates.Count != 7) || (schedule.ScheduleView == ScheduleView.WorkWeekView && schedule.VisibleDates.Count != 5) || (schedule.ScheduleView == ScheduleView.MonthView && schedule.VisibleDates.Count < 28))
      {
        ThreadPool.QueueUserWorkItem(async a => {
          Thread.Sleep(100);
          await RefreshSchedule();
        });
        return;
      }

      var fromDate = DateTime.MaxValue;
      var untilDate = DateTime.MinValue;

      // Finds the earliest and latest visible day, compared by date only. Example: a week view
      // showing March 3 to 9 gives fromDate March 3 and untilDate March 9.
      foreach (var v in schedule.VisibleDates)
      {
        var d = v.ToDate();
        if (d.Date < fromDate.Date)
        {
          fromDate = d.Date;
        }
        
        if (d.Date > untilDate.Date)
        {
          untilDate = d.Date;
        }
      }

      // Skips the rebuild when the visible range equals the last one; callers that need a rebuild
      // reset the range to MinValue/MaxValue first.
      if (fromDate == firstVisibleDate && untilDate == lastVisibleDate)
      {
        return;
      }

      firstVisibleDate = fromDate;
      lastVisibleDate = untilDate;
      
      // The range is stored before awaiting, so another refresh for the same dates that starts
      // during the load returns at the check above.
      var appointments = await GetEvents(fromDate, untilDate);
      
      // ItemsSource is set on the UI thread and only if the schedule has not been closed in the
      // meantime.
      App.RunOnUIThread(()=>
      {
        if (this.schedule != null)
        {
          this.schedule.ItemsSource = appointments;
        }
      });
    }
    
    /// <summary>
    /// Gives each appointment block a ScheduleAppointmentView. The wrapper is the event's
    /// appointment itself or the value of the library appointment's Id property, read by
    /// reflection. Notes are fetched lazily the first time a wrapper is shown.
    /// </summary>
    private void Schedule_AppointmentLoaded(object sender, AppointmentLoadedEventArgs e)
    {
      ScheduleAppointment app = null;

      if (e.Appointment is ScheduleAppointment)
      {
        app = ((ScheduleAppointment) e.Appointment);
      }
      else if (e.Appointment != null)
      {
        // The Id property is read by reflection including non-public members. Only a value of this
        // file's ScheduleAppointment type is used; anything else leaves app null and the library's
        // default view stays.
        var o = typeof(Com.Syncfusion.Schedule.ScheduleAppointment).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(e.Appointment);
        if (o is ScheduleAppointment)
        {
          app = (ScheduleAppointment) o;
        }
      }

      if (app != null)
      {
        // Notes start as null in GetEvents; setting them to "" first makes sure each wrapper
        // triggers only one background request. Any failure leaves the notes empty and is
        // swallowed.
        if (app.Notes == null)
        {
          app.Notes = "";
          ThreadPool.QueueUserWorkItem(async a =>
          {
            try
            {
              var response = await Client.GetAsync(new AppointmentsRequest() { Kind = AppointmentsRequestKinds.Appointment, Guid = app.Guid });
              if (response != null && response.Appointment != null && response.Appointment.Notes != null)
              {
                App.RunOnUIThread(()=>
                {
                  app.Notes = response.Appointment.Notes;
                  // Reassigning ItemsSource to itself makes the schedule load its appointments
                  // again so the fetched notes appear.
                  schedule.ItemsSource = schedule.ItemsSource;
                });
              }
            }
            catch (Exception)
            {
            }
          });
        }

        // The view captures the visible range as it is at this moment; it decides the continuation
        // arrows.
        e.View = new ScheduleAppointmentView(Context, app, e.Appointment, schedule, firstVisibleDate, lastVisibleDate);
      }
    }
    
    private void Schedule_MonthInlineLoaded(object sender, MonthInlineLoadedEventArgs e)
    {
      e.MonthInlineViewStyle.BackgroundColor = Element.ColorElevatedBackground;
      e.MonthInlineViewStyle.TextColor = Element.ColorElevatedForeground;
      e.MonthInlineViewStyle.TimeTextColor = Color.ForegroundGray;
      e.MonthInlineViewStyle.TimeTextFormat = "HH:mm";
    }
    
    /// <summary>
    /// Month inline entries take the wrapper's colour; entries of other types keep their own.
    /// </summary>
    private void Schedule_MonthInlineAppointmentLoaded(object sender, MonthInlineAppointmentLoadedEventArgs e)
    {
      var sa = e.Appointment as ScheduleAppointment;
      if (sa != null)
      {
        e.Appointment.Color = sa.Color;
      }
    }
    
    /// <summary>
    /// Opens the tapped item according to the type of its source object. Taps on empty cells do
    /// nothing.
    /// </summary>
    private async void Schedule_CellTapped(object sender, CellTappedEventArgs e)
    {
      ScheduleAppointment app = null;

      if (e.ScheduleAppointment is ScheduleAppointment)
      {
        app = ((ScheduleAppointment) e.ScheduleAppointment);
      }
      else if (e.ScheduleAppointment != null)
      {
        var o = typeof(Com.Syncfusion.Schedule.ScheduleAppointment).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(e.ScheduleAppointment);
        if (o is ScheduleAppointment)
        {
          app = (ScheduleAppointment) o;
        }
      }

      if (app != null)
      {
        if (app.Object is AppointmentBase)
        {
          await ((AppointmentBase)app.Object).Show(); 
        }

        if (app.Object is ReminderBase)
        {
          await ((ReminderBase)app.Object).Show(); 
        }
        
        if (app.Object is TaskBase)
        {
          await ((TaskBase) app.Object).Show();
        }
      }
    }
    
    /// <summary>
    /// Unlike the other handlers, this one does not fall back to the Id property; only direct
    /// wrapper instances are opened.
    /// </summary>
    private async void Schedule_MonthInlineAppointmentTapped(object sender, MonthInlineAppointmentTappedEventArgs e)
    {
      ScheduleAppointment app = null;

      if (e.ScheduleAppointment is ScheduleAppointment)
      {
        app = ((ScheduleAppointment) e.ScheduleAppointment);
      }

      if (app != null)
      {
        if (app.Object is AppointmentBase)
        {
          await ((AppointmentBase)app.Object).Show(); 
        }

        if (app.Object is ReminderBase)
        {
          await ((ReminderBase)app.Object).Show(); 
        }
        
        if (app.Object is TaskBase)
        {
          await ((TaskBase) app.Object).Show();
        }
      }
    }
    
    /// <summary>
    /// Double-tapping in week or month view switches to day view after a 100 ms delay on the UI
    /// thread.
    /// </summary>
    private void Schedule_CellDoubleTapped(object sender, CellTappedEventArgs e)
    {
      if (Mode != Modes.Day)
      {
        App.RunOnUIThreadDelayed(() =>
        {
          Mode = Modes.Day;
        }, 100);
      }
    }

    /// <summary>
    /// Long-pressing an item shows that item's own menu. Long-pressing an empty cell, or an item
    /// whose source type is not recognized, shows a menu for creating new items, limited to the
    /// enabled features.
    /// </summary>
    private void Schedule_CellLongPressed(object sender, CellTappedEventArgs e)
    {
      OptionsMenu.Options options = null;
      ScheduleAppointment app = null;

      if (e.ScheduleAppointment is ScheduleAppointment)
      {
        app = ((ScheduleAppointment) e.ScheduleAppointment);
      }
      else if (e.ScheduleAppointment != null)
      {
        var o = typeof(Com.Syncfusion.Schedule.ScheduleAppointment).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(e.ScheduleAppointment);
        if (o is ScheduleAppointment)
        {
          app = (ScheduleAppointment) o;
        }
      }

      if (app != null)
      {
        if (app.Object is AppointmentBase)
        {
          options = ((AppointmentBase) app.Object).GetOptions(null, true, true, true);
        }

        if (app.Object is ReminderBase)
        {
          options = ((ReminderBase) app.Object).GetOptions(null, true, true);
        }

        if (app.Object is TaskBase)
        {
          options = ((TaskBase) app.Object).GetOptions(null, null, false, true, true);
        }
      }

      // The new-item actions use the schedule's selected date as their starting date.
      if (options == null)
      {
        options = new OptionsMenu.Options();

        if (Features.AddAppointments)
        {
          options.Add(Localization.GetString("NewAppointment"), async () => await AddAppointment());
        }
        
        if (Features.AddReminders)
        {
          options.Add(Localization.GetString("NewReminder"), async () => await AddReminder());
        }
        
        if (Features.AddTasks)
        {
          options.Add(Localization.GetString("NewTask"), async () => await AddTask());
        }
      }

      OptionsMenu.Show(options, schedule);
    }

    /// <summary>
    /// Builds the items for fromDate to untilDate from the cached data. Appointments are always
    /// included; reminders and tasks depend on their show flags. Each item gets a colour that
    /// reflects its state.
    /// </summary>
    protected async System.Threading.Tasks.Task<ScheduleAppointmentCollection> GetEvents(DateTime fromDate, DateTime untilDate)
    {
      using (var op = new NetworkOperation())
      {
        // If the requested range is not covered, the cache is reloaded with three months of margin
        // on each side. Example: visible March 3 to 9 loads December 3 to June 9, so nearby
        // scrolling needs no new request.
        if (appointments == null || fromDate.Date < loadedFrom.Date || untilDate.Date > loadedUntil.Date)
        {
          await LoadData(fromDate.AddMonths(-3), untilDate.AddMonths(3));
        }

        var events = new ScheduleAppointmentCollection();

        foreach (var appointment in appointments)
        {
          // A missing start or end becomes MinValue. An end that is not after the start gets 30
          // minutes, so every appointment has a visible height.
          var sd = appointment.Start ?? DateTime.MinValue;
          var ed = appointment.End ?? DateTime.MinValue;
          if (ed <= sd)
          {
            ed = sd.AddMinutes(30);
          }

          // An item is kept if its start day or end day falls within the range, or if it spans the
          // whole range. Example: March 1 to 20 against March 3 to 9 matches only the third test.
          if ((sd.Date >= fromDate && sd.Date <= untilDate) || (ed.Date >= fromDate && ed.Date <= untilDate) || (sd.Date < fromDate && ed.Date > untilDate))
          {
            // Setters run in this order so the final UpdateStartTime and UpdateEndTime calls see
            // all inputs; StartTime must come before EndTime for the end-before-start check. Notes
            // stay null so AppointmentLoaded fetches them on demand.
            var schedAppointment = new ScheduleAppointment();
            schedAppointment.Guid = appointment.Guid ?? Guid.Empty;
            schedAppointment.Object = appointment;
            schedAppointment.TravelTime = appointment.TravelTime ?? TimeSpan.Zero;
            schedAppointment.StartDate = sd;
            schedAppointment.EndDate = ed;
            schedAppointment.AllDay = appointment.AllDay ?? false;
            schedAppointment.StartTime = sd;
            schedAppointment.EndTime = ed;
            schedAppointment.Text = appointment.TextForElement;
            schedAppointment.Notes = null;
            schedAppointment.Image = appointment.Image;
            schedAppointment.HasAlarm = appointment.HasAlarms;
            schedAppointment.IsRecurring = appointment.IsRecurring;

            // Colour rules: done items are gray, unconfirmed participation is dark magenta, then
            // the item's own 8-character hex colour if present. Without one, a future start is
            // dark gray, an unset date (year 1900 or earlier) uses the background colour, and
            // anything else is dark red.
            if (appointment.Done != null && appointment.Done.Value == true)
            {
              schedAppointment.Color = Global.ColorGray;
            }
            else
            {
              if (appointment.State != null)
              {
                switch (appointment.State.Value)
                {
                  case AppointmentParticipantStates.Unconfirmed:
                    schedAppointment.Color = Global.ColorDarkMagenta;
                    break;
                  default:
                    // Splits the 8 hex digits into four bytes and passes the last pair first.
                    // Example: "AABBCCDD" becomes FromArgb(0xDD, 0xAA, 0xBB, 0xCC).
                    if (appointment.Color != null && appointment.Color.Length == 8)
                    {
                      schedAppointment.Color = Color.FromArgb(byte.Parse(appointment.Color.Substring(6,2), System.Globalization.NumberStyles.HexNumber), byte.Parse(appointment.Color.Substring(0,2), System.Globalization.NumberStyles.HexNumber), byte.Parse(appointment.Color.Substring(2,2), System.Globalization.NumberStyles.HexNumber), byte.Parse(appointment.Color.Substring(4,2), System.Globalization.NumberStyles.HexNumber));
                    }
                    else
                    {
                      if (schedAppointment.StartTime.Date > DateTime.Now.Date)
                      {
                        schedAppointment.Color = Global.ColorDarkGray;
                      }
                      else
                      {
                        if (schedAppointment.StartTime.Date.Year <= 1900)
                        {
                          schedAppointment.Color = Element.ColorBackground;
                        }
                        else
                        {
                          schedAppointment.Color = Global.ColorDarkRed;
                        }
                      }
                    }

                    break;
                }
              }
              else if (appointment.Color != null && appointment.Color.Length == 8)
              {
                schedAppointment.Color = Color.FromArgb(byte.Parse(appointment.Color.Substring(6,2), System.Globalization.NumberStyles.HexNumber), byte.Parse(appointment.Color.Substring(0,2), System.Globalization.NumberStyles.HexNumber), byte.Parse(appointment.Color.Substring(2,2), System.Globalization.NumberStyles.HexNumber), byte.Parse(appointment.Color.Substring(4,2), System.Globalization.NumberStyles.HexNumber));
              }
              else
              {
                if (schedAppointment.StartTime.Date > DateTime.Now.Date)
                {
                  schedAppointment.Color = Global.ColorDarkGray;
                }
                else
                {
                  if (schedAppointment.StartTime.Date.Year <= 1900)
                  {
                    schedAppointment.Color = Element.ColorBackground;
                  }
                  else
                  {
                    schedAppointment.Color = Global.ColorDarkRed;
                  }
                }
              }
            }

            events.Add(schedAppointment);
          }
        }

        // Reminders are filtered by showBirthdays per item. The list is the one LoadData created,
        // and it is empty when the server returned no reminders.
        if (showReminders)
        {
          foreach (var reminder in reminders)
          {
            if (reminder.IsBirthday != true || showBirthdays)
            {
              var sd = reminder.DateTime ?? DateTime.MinValue;
              // A reminder at exactly midnight is shown as all day. Its end equals its start, and
              // the EndTime setter then stretches it to 23:59:59; other reminders get a 30-minute
              // block.
              var allDay = sd.Hour == 0 && sd.Minute == 0;
              if (allDay)
              {
                sd = sd.Date;
              }
              var ed = allDay ? (sd.Date) : (sd.AddMinutes(30));

              if ((sd.Date >= fromDate && sd.Date <= untilDate) || (ed.Date >= fromDate && ed.Date <= untilDate) || (sd.Date < fromDate && ed.Date > untilDate))
              {
                var schedAppointment = new ScheduleAppointment();
                schedAppointment.Guid = reminder.Guid ?? Guid.Empty;
                schedAppointment.Object = reminder;
                schedAppointment.StartDate = sd;
                schedAppointment.EndDate = ed;
                schedAppointment.AllDay = allDay;
                schedAppointment.StartTime = sd;
                schedAppointment.EndTime = ed;
                schedAppointment.Text = reminder.TextForElement;
                schedAppointment.Notes = null;
                schedAppointment.Image = reminder.Image;
                schedAppointment.HasAlarm = reminder.HasAlarm;
                schedAppointment.IsRecurring = reminder.IsRecurring;

                // Reminder colours: future days dark gray; today dark blue when the date check
                // against the current moment passes or the reminder is at midnight, otherwise dark
                // red; past days dark red, or the background colour when the date is unset.
                if (schedAppointment.StartTime.Date > DateTime.Now.Date)
                {
                  schedAppointment.Color = Global.ColorDarkGray;
                }
                else if (schedAppointment.StartTime.Date == DateTime.Now.Date)
                {
                  if (schedAppointment.StartTime.Date > DateTime.Now || (schedAppointment.StartTime.Hour == 0 && schedAppointment.StartTime.Minute == 0))
                  {
                    schedAppointment.Color = Global.ColorDarkBlue;
                  }
                  else
                  {
                    schedAppointment.Color = Global.ColorDarkRed;
                  }
                }
                else
                {
                  if (schedAppointment.StartTime.Date.Year <= 1900)
                  {
                    schedAppointment.Color = Element.ColorBackground;
                  }
                  else
                  {
                    schedAppointment.Color = Global.ColorDarkRed;
                  }
                }

                events.Add(schedAppointment);
              }
            }
          }
        }

        // Tasks are always shown as all-day spans. The span is worked out from state, due date,
        // task date and start date before the same range test is applied.
        if (showTasks)
        {
          foreach (var task in tasks)
          {
            DateTime sd;
            DateTime ed;

            // Done tasks span their start date to their end date. Open tasks with a real due date
            // span from the task date to the due date, or sit on the due date alone if that is not
            // later. The others sit on the task date.
            if (task.State == TaskStates.Done)
            {
              sd = (task.StartDate ?? DateTime.MinValue).Date;
              ed = (task.EndDate ?? DateTime.MinValue).Date;
            }
            else if (task.DueDate != null && task.DueDate.Value.Year > 1900)
            {
              if (task.DueDate.Value.Date > (task.Date ?? DateTime.MinValue).Date)
              {
                sd = (task.Date ?? DateTime.MinValue).Date;
              }
              else
              {
                sd = task.DueDate.Value.Date;
              }
              ed = task.DueDate.Value.Date;
            }
            else
            {
              sd = (task.Date ?? DateTime.MinValue).Date;
              ed = (task.Date ?? DateTime.MinValue).Date;
            }
            
            // For a task in progress, the span starts at its start date if that is later. Example:
            // task date March 1, due March 5 and started March 3 gives a span of March 3 to 5.
            if (task.State == TaskStates.InProgress)
            {
              if (task.StartDate != null)
              {
                if (task.StartDate.Value.Date > sd.Date)
                {
                  sd = task.StartDate.Value.Date;
                }
              }
            }
                        
            if (sd.Date >= fromDate && sd.Date <= untilDate || ed.Date >= fromDate && ed.Date <= untilDate || sd.Date < fromDate && ed.Date > untilDate)
            {
              var schedAppointment = new ScheduleAppointment();
              schedAppointment.Guid = task.Guid ?? Guid.Empty;
              schedAppointment.Object = task;
              schedAppointment.StartDate = sd;
              schedAppointment.EndDate = ed;
              schedAppointment.AllDay = true;
              schedAppointment.StartTime = sd;
              schedAppointment.EndTime = ed;
              schedAppointment.Text = task.Text;
              schedAppointment.Notes = null;
              schedAppointment.Image = task.Image;
              schedAppointment.HasAlarm = false;
              schedAppointment.IsRecurring = task.IsRecurring;

              // Task colours: done gray, due today dark blue, due later dark gray, overdue dark
              // red. Tasks without a real due date use the background colour.
              if (task.State == TaskStates.Done)
              {
                schedAppointment.Color = Global.ColorGray;
              }
                  
              else if (task.DueDate != null)
              {
                if (task.DueDate.Value.Year > 1900)
                {
                  if (task.State != TaskStates.Done)
                  {
                    if (task.DueDate.Value.Date == DateTime.Now.Date)
                    {
                      schedAppointment.Color = Global.ColorDarkBlue;
                    }
                    else if (task.DueDate.Value.Date > DateTime.Now.Date)
                    {
                      schedAppointment.Color = Global.ColorDarkGray;
                    }
                    else if ((task.DueDate ?? new DateTime(1, 1, 1)).Date <= new DateTime(1900, 1, 1))
                    {
                      schedAppointment.Color = Element.ColorBackground;
                    }
                    else
                    {
                      schedAppointment.Color = Global.ColorDarkRed;
                    }
                  }
                  else
                  {
                    schedAppointment.Color = Element.ColorBackground;
                  }
                }
                else
                {
                  schedAppointment.Color = Element.ColorBackground;
                }
              }
              else
              {
                schedAppointment.Color = Element.ColorBackground;
              }
              
              events.Add(schedAppointment);
            }
          }
        }

        return events;
      }
    }

    /// <summary>
    /// The lists are replaced and the window is recorded before the request, so a failed or null
    /// response leaves empty lists for this window rather than stale data. Exactly one of resource
    /// and userOrGroup must be set, because the request reads a Guid from one of them.
    /// </summary>
    private async System.Threading.Tasks.Task LoadData(DateTime fromDate, DateTime untilDate)
    {
      appointments = new List<AppointmentBase>();
      reminders = new List<ReminderBase>();
      tasks = new List<TaskBase>();
      loadedFrom = fromDate;
      loadedUntil = untilDate;

      // A resource view asks for participant appointments and a user or group view asks for that
      // owner's appointments. Reminders and tasks are requested only for a user or group; done
      // appointments only when shown, done tasks never, and times are kept out of the subjects.
      var response = await Client.GetAsync(new AppointmentsRequest() { Kind = (resource != null) ? AppointmentsRequestKinds.ForAppointmentParticipant : AppointmentsRequestKinds.ForUserOrGroup, Parent = (resource != null) ? resource.Guid : userOrGroup.Guid, Active = true, InActive = showDoneAppointments, IncludeUnconfirmedAppointments = true, IncludeReminders = (userOrGroup != null && showReminders), IncludeBirthdays = showBirthdays, IncludeTasks = (userOrGroup != null && showTasks), IncludeDoneTasks = false, FromDate = loadedFrom, UntilDate = loadedUntil, IncludeColor = true, IncludeTimeInSubject = false });

      if (response != null)
      {
        if (response.Appointments != null)
        {
          foreach (var appointment in response.Appointments)
          {
            appointments.Add(appointment);
          }
        }

        if (response.Reminders != null)
        {
          foreach (var reminder in response.Reminders)
          {
            reminders.Add(reminder);
          }
        }
        
        if (response.Tasks != null)
        {
          foreach (var task in response.Tasks)
          {
            tasks.Add(task);
          }
        }
      }
    }
    
    /// <summary>
    /// The list starts with no owner and is marked dirty; it loads for the real owner through
    /// ReloadForOtherParent when the List tab is first shown.
    /// </summary>
    protected override CalendarList CreateElementList()
    {
      var list = new CalendarList((UserBase)null);
      list.calendarContainer = this;
      list.PullToRefresh = true;
      listNeedsLoad = true;
      return list;
    }

    /// <summary>
    /// Both optional views are always enabled here, so Tabs lists all four modes and the fallback
    /// branches in the tab mapping are not reached while this holds.
    /// </summary>
    private void UpdateAvailableViews()
    {
      hasWeekView = true;
      hasMonthView = true;
    }
    
    /// <summary>
    /// After a rotation, the available views are re-evaluated, the mode falls back to Day if
    /// needed, and the tabs are rebuilt before the schedule refresh is forced.
    /// </summary>
    public override async void OrientationChanged()
    {
      base.OrientationChanged();

      UpdateAvailableViews();

      if (mode == Modes.Week && !hasWeekView)
      {
        Mode = Modes.Day;
      }
      if (mode == Modes.Month && !hasMonthView)
      {
        Mode = Modes.Day;
      }

      // Clearing the stored index makes the following UpdateSelectedTabIndex count as a change, so
      // the rebuilt tab bar shows the right tab.
      selectedTabIndex = -1;
      UpdateTabs();
      
      UpdateSelectedTabIndex();
      
      firstVisibleDate = DateTime.MinValue;
      lastVisibleDate = DateTime.MaxValue;

      await RefreshSchedule();
    }
    
    /// <summary>
    /// Inverse of OnSelectedTabIndexChanged: each mode's index shifts down when the optional tabs
    /// before it are missing. Example: List is index 3 with both views, 2 with one, 1 with neither.
    /// </summary>
    private void UpdateSelectedTabIndex()
    {
      switch (mode)
      {
        case Modes.Day:
          SelectedTabIndex = 0;
          break;
        
        case Modes.Week:
          SelectedTabIndex = 1;
          break;
        
        case Modes.Month:
          if (hasWeekView)
          {
            SelectedTabIndex = 2;
          }
          else
          {
            SelectedTabIndex = 1;
          }
          break;
        
        case Modes.List:
          if (hasWeekView)
          {
            if (hasMonthView)
            {
              SelectedTabIndex = 3;
            }
            else
            {
              SelectedTabIndex = 2;
            }
          }
          else if (hasMonthView)
          {
            SelectedTabIndex = 2;
          }
          else
          {
            SelectedTabIndex = 1;
          }
          break;
      }
    }
    
    /// <summary>
    /// The add action is offered unless the list is in selection mode. Select or Done appears only
    /// in list mode when more than one element can be selected.
    /// </summary>
    protected override void SetActions()
    {
      if (Features.AddAppointments)
      {
        if (Mode != Modes.List || list == null || !list.Selecting)
        {
          SetAddAction(HandleAddAction);
        }
      }
      
      if (Mode == Modes.List && list != null && list.Elements != null)
      {
        // Counting stops at the second selectable element, since only "more than one" matters.
        var cnt = 0;
        foreach (var element in list.Elements)
        {
          if (element.Selectable)
          {
            cnt++;
            if (cnt > 1)
            {
              break;
            }
          }
        }
        if (cnt > 1)
        {
          if (!list.Selecting)
          {
            SetSelectAction(HandleBeginSelectionAction);
          }
          else
          {
            SetDoneAction(HandleEndSelectionAction);
          }
        }
      }
    }

    private async System.Threading.Tasks.Task HandleAddAction()
    {
      await AddAppointment();
    }
    
    /// <summary>
    /// Starts the new appointment at the schedule's selected date, or MinValue when nothing real is
    /// selected. A user or group owner is preferred over a resource.
    /// </summary>
    private async System.Threading.Tasks.Task AddAppointment()
    {
      DateTime initialDateTime;
      if (schedule.SelectedDate != null)
      {
        var dt = schedule.SelectedDate.ToDateTime();
        if (dt.Year > 1900)
        {
          initialDateTime = dt;
        }
        else
        {
          initialDateTime = DateTime.MinValue;
        }
      }
      else
      {
        initialDateTime = DateTime.MinValue;
      }

      if (userOrGroup != null)
      {
        await Appointment.New(initialDateTime, userOrGroup);
      }
      else if (resource != null)
      {
        await Appointment.New(initialDateTime, resource);
      }
    }

    /// <summary>
    /// Reminders belong to users or groups, so in a resource view nothing is created.
    /// </summary>
    private async System.Threading.Tasks.Task AddReminder()
    {
      DateTime initialDateTime;
      if (schedule.SelectedDate != null)
      {
        var dt = schedule.SelectedDate.ToDateTime();
        if (dt.Year > 1900)
        {
          initialDateTime = dt;
        }
        else
        {
          initialDateTime = DateTime.MinValue;
        }
      }
      else
      {
        initialDateTime = DateTime.MinValue;
      }
      
      if (userOrGroup != null)
      {
        await Reminder.New(initialDateTime);
      }
    }
    
    /// <summary>
    /// As with reminders, a new task is opened only when the calendar belongs to a user or group.
    /// </summary>
    private async System.Threading.Tasks.Task AddTask()
    {
      DateTime initialDateTime;
      if (schedule.SelectedDate != null)
      {
        var dt = schedule.SelectedDate.ToDateTime();
        if (dt.Year > 1900)
        {
          initialDateTime = dt;
        }
        else
        {
          initialDateTime = DateTime.MinValue;
        }
      }
      else
      {
        initialDateTime = DateTime.MinValue;
      }
      
      if (userOrGroup != null)
      {
        await Complete.Task.New();
      }
    }

    /// <summary>
    /// Runs on a worker thread; BeginSelection then posts the work back to the UI thread.
    /// </summary>
    private async System.Threading.Tasks.Task HandleBeginSelectionAction()
    {
      await System.Threading.Tasks.Task.Run(() =>
      {
        BeginSelection();
      });
    }

    /// <summary>
    /// Checks disposed on the UI thread, because the container may have been torn down before the
    /// posted work runs.
    /// </summary>
    private void BeginSelection()
    {
      App.RunOnUIThread(() =>
      {
        if (disposed)
        {
          return;
        }
        list.BeginSelection();
        DisplayActions();
      });
    }

    private async System.Threading.Tasks.Task HandleEndSelectionAction()
    {
      await System.Threading.Tasks.Task.Run(() =>
      {
        EndSelection();
      });
    }

    internal void EndSelection()
    {
      App.RunOnUIThread(() =>
      {
        if (disposed)
        {
          return;
        }
        list.EndSelection();
        DisplayActions();
      });
    }
    
    protected override OptionsMenu.Options GetOptionsForSelectedElements()
    {
      return GetOptions();
    }

    /// <summary>
    /// In selection mode, builds a menu for the selected elements. Otherwise it builds the
    /// container menu with the owner picker, the visibility toggles and refresh.
    /// </summary>
    protected override OptionsMenu.Options GetOptions()
    {
      var options = new OptionsMenu.Options();

      if (Mode == Modes.List && list != null && list.Selecting)
      {
        var selectedElements = list.SelectedElements;
        if (selectedElements.Count > 0)
        {
          var appointments = new Appointments();
          var reminders = new Reminders();
          var tasks = new Tasks();
          var hasDeletable = false;
          var allDeletable = true;
          // Sorts the selected elements into appointments, reminders and tasks. Scanning stops at
          // the first deletable element that cannot be deleted, so elements after it are not
          // collected.
          foreach (var selectedElement in selectedElements)
          {
            if (selectedElement is AppointmentElement)
            {
              appointments.Add(((AppointmentElement) selectedElement).Appointment);
            }

            if (selectedElement is ReminderElement)
            {
              reminders.Add(((ReminderElement) selectedElement).Reminder);
            }
            
            if (selectedElement is TaskElement)
            {
              tasks.Add(((TaskElement) selectedElement).Task);
            }

            if (typeof(IDeletableElement).IsAssignableFrom(selectedElement.GetType()))
            {
              hasDeletable = true;
              if (!((IDeletableElement) selectedElement).CanDelete)
              {
                allDeletable = false;
              }

              if (hasDeletable && !allDeletable)
              {
                break;
              }
            }
          }
          
          OptionsMenu.Options chosenOptions = null;

          // Type-specific actions are offered only when every collected element is of one kind; a
          // mixed selection gets only the delete entry.
          if (appointments.Count > 0)
          {
            if (reminders.Count == 0 && tasks.Count == 0)
            {
              chosenOptions = appointments.GetOptions(list);
            }
          }
          else if (reminders.Count > 0)
          {
            if (appointments.Count == 0 && tasks.Count == 0)
            {
              chosenOptions = reminders.GetOptions(list);
            }
          }
          else if (tasks.Count > 0)
          {
            if (appointments.Count == 0 && reminders.Count == 0)
            {
              chosenOptions = tasks.GetOptions(list);
            }
          }

          if (chosenOptions != null)
          {
            foreach (var option in chosenOptions)
            {
              options.Add(option);
            }
          }
          
          // Delete appears whenever any selected element is deletable, with allDeletable passed
          // along with the entry.
          if (hasDeletable)
          {
            options.Add(Localization.GetString("Delete") + "...", HandleDeleteAction, allDeletable, true);
          }
        }
      }
      else
      {
        // The owner picker is hidden in tablet mode; the done-appointments toggle is shown only
        // for the schedule views.
        if (!Global.UseTabletMode)
        {
          options.Add(Localization.GetString("UserGroupOrResource") + "...", HandleChangeUserOrGroupAction);
        }

        if (Mode != Modes.List)
        {
          if (!showDoneAppointments)
          {
            options.Add(Localization.GetString("Calendar_ShowDoneAppointments"), HandleShowDoneAppointments);
          }
          else
          {
            options.Add(Localization.GetString("Calendar_HideDoneAppointments"), HandleHideDoneAppointments);
          }
        }

        // The reminder, birthday and task toggles need server build 138 or above, and birthdays
        // can be toggled only while reminders are shown.
        if (Client.ServerBuild >= 138)
        {
          if (!showReminders)
          {
            options.Add(Localization.GetString("Calendar_ShowReminders"), HandleShowReminders);
          }
          else
          {
            options.Add(Localization.GetString("Calendar_HideReminders"), HandleHideReminders);
            
            
            if (!showBirthdays)
            {
              options.Add(Localization.GetString("Calendar_ShowBirthdays"), HandleShowBirthdays);
            }
            else
            {
              options.Add(Localization.GetString("Calendar_HideBirthdays"), HandleHideBirthdays);
            }
          }
          
          if (!showTasks)
          {
            options.Add(Localization.GetString("Calendar_ShowTasks"), HandleShowTasks);
          }
          else
          {
            options.Add(Localization.GetString("Calendar_HideTasks"), HandleHideTasks);
          }
        }

        options.Add(Localization.GetString(Localization.GetString("RefreshView")), HandleRefresh);
      }
      
      return options;
    }

    private async System.Threading.Tasks.Task HandleRefresh()
    {
      await ReloadData();
    }
    
    /// <summary>
    /// Opens a picker for users, groups and resources with appointment rights. Selections without a
    /// valid Guid are ignored, and the setters clear the other kind of owner.
    /// </summary>
    private async System.Threading.Tasks.Task HandleChangeUserOrGroupAction()
    {
      var container = new SelectUserGroupOrResourceContainer(UsersList.UsersListKinds.UsersGroupsAndResourcesWithAppointmentRights, userOrGroup, resource);
      container.Title = Localization.GetString("Select");
      container.UserOrGroupSelected += async (UserBase ub)  =>
      {
        if (ub != null && ub.Guid != null && ub.Guid != Guid.Empty)
        {
          SetUserOrGroup(ub);
        }
      };
      container.ResourceSelected += async (AppointmentsResource r)  =>
      {
        if (r != null && r.Guid != null && r.Guid != Guid.Empty)
        {
          SetResource(r);
        }
      };
      await container.ShowInPopupOrModal();
    }
    
    /// <summary>
    /// Each toggle returns early when already in the requested state; otherwise it updates the
    /// field, saves it to Settings and reloads with the new filter.
    /// </summary>
    private async System.Threading.Tasks.Task HandleShowDoneAppointments()
    {
      if (showDoneAppointments)
      {
        return;
      }
      
      showDoneAppointments = true;
      Settings.CalendarShowDoneAppointments = true;
      
      await ReloadData();
    }
    
    private async System.Threading.Tasks.Task HandleHideDoneAppointments()
    {
      if (!showDoneAppointments)
      {
        return;
      }
      
      showDoneAppointments = false;
      Settings.CalendarShowDoneAppointments = false;
      
      await ReloadData();
    }
    
    private async System.Threading.Tasks.Task HandleShowReminders()
    {
      if (showReminders)
      {
        return;
      }
      
      showReminders = true;
      Settings.CalendarShowReminders = true;
      
      await ReloadData();
    }
    
    private async System.Threading.Tasks.Task HandleHideReminders()
    {
      if (!showReminders)
      {
        return;
      }
      
      showReminders = false;
      Settings.CalendarShowReminders = false;
      
      await ReloadData();
    }
    
    private async System.Threading.Tasks.Task HandleShowBirthdays()
    {
      if (showBirthdays)
      {
        return;
      }
      
      showBirthdays = true;
      Settings.CalendarShowBirthdays = true;
      
      await ReloadData();
    }
    
    private async System.Threading.Tasks.Task HandleHideBirthdays()
    {
      if (!showBirthdays)
      {
        return;
      }
      
      showBirthdays = false;
      Settings.CalendarShowBirthdays = false;
      
      await ReloadData();
    }
    
    private async System.Threading.Tasks.Task HandleShowTasks()
    {
      if (showTasks)
      {
        return;
      }
      
      showTasks = true;
      Settings.CalendarShowTasks = true;
      
      await ReloadData();
    }
    
    private async System.Threading.Tasks.Task HandleHideTasks()
    {
      if (!showTasks)
      {
        return;
      }
      
      showTasks = false;
      Settings.CalendarShowTasks = false;
      
      await ReloadData();
    }
    
    /// <summary>
    /// Deletes nothing if any selected deletable element cannot be deleted. A single element is
    /// deleted directly; several are deleted inside BeginUpdates/EndUpdates so the list is updated
    /// in one batch.
    /// </summary>
    private async System.Threading.Tasks.Task HandleDeleteAction()
    {
      var selectedElements = list.SelectedElements;
      if (selectedElements == null || selectedElements.Count == 0)
      {
        return;
      }

      var deletableElements = new List<IDeletableElement>();
      
      foreach (var selectedElement in selectedElements)
      {
        if (typeof(IDeletableElement).IsAssignableFrom(selectedElement.GetType()))
        {
          deletableElements.Add((IDeletableElement) selectedElement);
          // One element that cannot be deleted cancels the whole operation before anything is
          // removed.
          if (!((IDeletableElement) selectedElement).CanDelete)
          {
            return;
          }
        }
      }

      if (deletableElements.Count == 1)
      {
        await deletableElements[0].Delete();
      }
      else
      {
        list.BeginUpdates();
        try
        {
          foreach (var deletableElement in deletableElements)
          {
            // CanDelete is checked again before each delete.
            if (deletableElement.CanDelete)
            {
              await deletableElement.Delete();
            }
          }
        }
        finally
        {
          list.EndUpdates();
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }

    #endregion


    #region Class methods
    
    private static List<SyncfusionCalendarContainer> containers = new List<SyncfusionCalendarContainer>();
    private static object containersSyncRoot = new object();
    
    /// <summary>
    /// The static constructor subscribes once per process, so each change event is handled once and
    /// then fanned out to the containers.
    /// </summary>
    static SyncfusionCalendarContainer()
    {
      Refreshs.RefreshAppointment += RefreshAppointment;
      Refreshs.RemoveAppointment += RemoveAppointment;
      Refreshs.RefreshReminder += RefreshReminder;
      Refreshs.RemoveReminder += RemoveReminder;
      Refreshs.RefreshTask += RefreshTask;
      Refreshs.RemoveTask += RemoveTask;
    }
    
    /// <summary>
    /// Events without a valid Guid are ignored; otherwise each container returned by GetContainers
    /// applies the change in turn, awaited one after another.
    /// </summary>
    private static async System.Threading.Tasks.Task RefreshAppointment(Appointment appointment, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForResources)
    {
      if (appointment == null || appointment.Guid == null || appointment.Guid.Value == Guid.Empty)
      {
        return;
      }

      foreach (SyncfusionCalendarContainer container in GetContainers())
      {
        await container.DoRefreshAppointment(appointment, showInOverview, showForUsersAndGroups, showForContactsAndContactPersons, showForResources);
      }
    }

    /// <summary>
    /// Decides whether the changed appointment belongs to this calendar. It then updates or removes
    /// it in the cached data, forces a schedule refresh, and adds, refreshes or removes it in the
    /// list.
    /// </summary>
    private async System.Threading.Tasks.Task DoRefreshAppointment(Appointment appointment, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForResources)
    {
      if (appointment == null || appointment.Guid == null || appointment.Guid.Value == Guid.Empty)
      {
        return;
      }

      // Membership is checked against the resource list for a resource view, or the user and group
      // list otherwise; contacts are not considered.
      bool include;
      if (resource != null && resource.Guid != null)
      {
        include = showForResources != null && showForResources.Contains(resource.Guid.Value);
      }
      else if (userOrGroup != null && userOrGroup.Guid != null)
      {
        include = showForUsersAndGroups != null && showForUsersAndGroups.Contains(userOrGroup.Guid.Value);
      }
      else
      {
        include = false;
      }
      
      if (include)
      {
        if (appointment.Done.GetValueOrDefault() && !showDoneAppointments)
        {
          include = false;
        }
      }
      
      if (include)
      {
        if (appointment.State != null)
        {
          if (appointment.State == AppointmentParticipantStates.Declined)
          {
            include = false;
          }
        }
      }

      // Cached appointments are changed only if data has been loaded: an included appointment
      // replaces its entry by Guid or is appended, and an excluded one is removed.
      if (appointments != null)
      {
        var update = false;

        if (include)
        {
          var found = false;
          for (var i = 0; i < appointments.Count; i++)
          {
            var guid = appointments[i].Guid ?? Guid.Empty;
            if (guid == appointment.Guid)
            {
              appointments[i] = appointment;
              found = true;
              break;
            }
          }
          
          if (!found)
          {
            appointments.Add(appointment);
          }
          
          update = true;
        }
        else
        {
          for (var i = 0; i < appointments.Count; i++)
          {
            var guid = appointments[i].Guid ?? Guid.Empty;
            if (guid == appointment.Guid)
            {
              appointments.RemoveAt(i);
              update = true;
              break;
            }
          }
        }

        // The range reset is required, because the visible dates have not changed and
        // RefreshSchedule would otherwise return without rebuilding.
        if (update && schedule != null)
        {
          firstVisibleDate = DateTime.MinValue;
          lastVisibleDate = DateTime.MaxValue;
          await RefreshSchedule();
        }
      }
      
      // The list shows only appointments that are not done, so a done appointment is removed from
      // the list even when the schedule keeps it.
      include = include && (appointment.Done == null || appointment.Done.Value == false);

      if (include)
      {
        if (list != null && list.Elements != null)
        {
          if (!list.ContainsAppointment(appointment))
          {
            await list.AddAppointment(appointment);
          }
          else
          {
            await list.RefreshAppointment(appointment);
          }
        }
      }
      else if (list != null && list.Elements != null)
      {
        if (list.ContainsAppointment(appointment))
        {
          await list.RemoveAppointment(appointment);
        }
      }
    }

    private static async System.Threading.Tasks.Task RemoveAppointment(Guid appointment)
    {
      if (appointment == Guid.Empty)
      {
        return;
      }

      foreach (SyncfusionCalendarContainer container in GetContainers())
      {
        await container.DoRemoveAppointment(appointment);
      }
    }

    /// <summary>
    /// Removes every cached entry with the Guid, advancing the index only when nothing was removed,
    /// then refreshes the schedule. The list is asked to remove the Guid regardless of the cache.
    /// </summary>
    private async System.Threading.Tasks.Task DoRemoveAppointment(Guid appointment)
    {
      if (appointment == Guid.Empty)
      {
        return;
      }

      if (appointments != null)
      {
        var update = false;
        for (var i = 0; i < appointments.Count; )
        {
          var guid = appointments[i].Guid ?? Guid.Empty;
          if (guid == appointment)
          {
            appointments.RemoveAt(i);
            update = true;
          }
          else
          {
            i++;
          }
        }

        if (update && schedule != null)
        {
          firstVisibleDate = DateTime.MinValue;
          lastVisibleDate = DateTime.MaxValue;
          await RefreshSchedule();
        }
      }
      
      if (list != null && list.Elements != null)
      {
        await list.RemoveAppointment(appointment);
      }
    }
    
    /// <summary>
    /// Fans a reminder change out to every container; contact lists are passed through but not used
    /// for membership.
    /// </summary>
    private static async System.Threading.Tasks.Task RefreshReminder(Reminder reminder, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
    {
      if (reminder == null || reminder.Guid == null || reminder.Guid.Value == Guid.Empty)
      {
        return;
      }

      foreach (SyncfusionCalendarContainer container in GetContainers())
      {
        await container.DoRefreshReminder(reminder, showInOverview, showForUsersAndGroups, showForContactsAndContactPersons);
      }
    }
    
    /// <summary>
    /// Does nothing while reminders are hidden or not yet loaded. Membership depends only on the
    /// user or group, so resource views never include reminders, and birthdays follow
    /// showBirthdays.
    /// </summary>
    private async System.Threading.Tasks.Task DoRefreshReminder(Reminder reminder, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons)
    {
      if (!showReminders)
      {
        return;
      }
      
      if (reminder == null || reminder.Guid == null || reminder.Guid.Value == Guid.Empty)
      {
        return;
      }

      if (reminders == null)
      {
        return;
      }
      
      bool include;
      if (userOrGroup != null && userOrGroup.Guid != null)
      {
        include = showForUsersAndGroups != null && showForUsersAndGroups.Contains(userOrGroup.Guid.Value);
      }
      else
      {
        include = false;
      }

      if (include)
      {
        if (reminder.IsBirthday.GetValueOrDefault() && !showBirthdays)
        {
          include = false;
        }
      }
      

      var update = false;

      if (include)
      {
        var found = false;
        for (var i = 0; i < reminders.Count; i++)
        {
          var guid = reminders[i].Guid ?? Guid.Empty;
          if (guid == reminder.Guid)
          {
            reminders[i] = reminder;
            found = true;
            break;
          }
        }
          
        if (!found)
        {
          reminders.Add(reminder);
        }
        
        update = true;
      }
      else
      {
        for (var i = 0; i < reminders.Count; i++)
        {
          var guid = reminders[i].Guid ?? Guid.Empty;
          if (guid == reminder.Guid)
          {
            reminders.RemoveAt(i);
            update = true;
            break;
          }
        }
      }

      if (update && schedule != null)
      {
        firstVisibleDate = DateTime.MinValue;
        lastVisibleDate = DateTime.MaxValue;
        await RefreshSchedule();
      }
      
      if (include)
      {
        if (list != null && list.Elements != null)
        {
          if (!list.ContainsReminder(reminder))
          {
            await list.AddReminder(reminder);
          }
          else
          {
            await list.RefreshReminder(reminder);
          }
        }
      }
      else if (list != null && list.Elements != null)
      {
        if (list.ContainsReminder(reminder))
        {
          await list.RemoveReminder(reminder);
        }
      }
    }

    private static async System.Threading.Tasks.Task RemoveReminder(Guid reminder)
    {
      if (reminder == Guid.Empty)
      {
        return;
      }

      foreach (SyncfusionCalendarContainer container in GetContainers())
      {
        await container.DoRemoveReminder(reminder);
      }
    }
    
    private async System.Threading.Tasks.Task DoRemoveReminder(Guid reminder)
    {
      if (!showReminders)
      {
        return;
      }
      
      if (reminder == Guid.Empty)
      {
        return;
      }

      if (reminders != null)
      {
        var update = false;
        for (var i = 0; i < reminders.Count; )
        {
          var guid = reminders[i].Guid ?? Guid.Empty;
          if (guid == reminder)
          {
            reminders.RemoveAt(i);
            update = true;
          }
          else
          {
            i++;
          }
        }
        
        if (update && schedule != null)
        {
          firstVisibleDate = DateTime.MinValue;
          lastVisibleDate = DateTime.MaxValue;
          await RefreshSchedule();
        }
      }
      
      if (list != null && list.Elements != null)
      {
        await list.RemoveReminder(reminder);
      }
    }

    /// <summary>
    /// The category list is not passed on; DoRefreshTask decides only from showInOverview.
    /// </summary>
    private static async System.Threading.Tasks.Task RefreshTask(Complete.Task task, bool showInOverview, List<Guid> showForUsersAndGroups, List<Guid> showForContactsAndContactPersons, List<Guid> showForCategories)
    {
      if (task == null || task.Guid == null || task.Guid.Value == Guid.Empty)
      {
        return;
      }

      foreach (SyncfusionCalendarContainer container in GetContainers())
      {
        await container.DoRefreshTask(task, showInOverview);
      }
    }
    
    /// <summary>
    /// Does nothing while tasks are hidden or not yet loaded. A task is kept exactly when
    /// showInOverview is true, independent of the calendar's owner.
    /// </summary>
    private async System.Threading.Tasks.Task DoRefreshTask(Complete.Task task, bool showInOverview)
    {
      if (!showTasks)
      {
        return;
      }
      
      if (task == null || task.Guid == null || task.Guid.Value == Guid.Empty)
      {
        return;
      }

      if (tasks == null)
      {
        return;
      }

      var include = showInOverview;

      var update = false;

      if (include)
      {
        var found = false;
        for (var i = 0; i < tasks.Count; i++)
        {
          var guid = tasks[i].Guid ?? Guid.Empty;
          if (guid == task.Guid)
          {
            tasks[i] = task;
            found = true;
            break;
          }
        }
          
        if (!found)
        {
          tasks.Add(task);
        }
        
        update = true;
      }
      else
      {
        for (var i = 0; i < tasks.Count; i++)
        {
          var guid = tasks[i].Guid ?? Guid.Empty;
          if (guid == task.Guid)
          {
            tasks.RemoveAt(i);
            update = true;
            break;
          }
        }
      }

      if (update && schedule != null)
      {
        firstVisibleDate = DateTime.MinValue;
        lastVisibleDate = DateTime.MaxValue;
        await RefreshSchedule();
      }
      
      if (include)
      {
        if (list != null && list.Elements != null)
        {
          if (!list.ContainsTask(task))
          {
            await list.AddTask(task);
          }
          else
          {
            await list.RefreshTask(task);
          }
        }
      }
      else if (list != null && list.Elements != null)
      {
        if (list.ContainsTask(task))
        {
          await list.RemoveTask(task);
        }
      }
    }

    private static async System.Threading.Tasks.Task RemoveTask(Guid task)
    {
      if (task == Guid.Empty)
      {
        return;
      }

      foreach (SyncfusionCalendarContainer container in GetContainers())
      {
        await container.DoRemoveTask(task);
      }
    }
    
    /// <summary>
    /// Like DoRemoveAppointment, but skipped entirely while tasks are hidden, in which case the
    /// list is not updated either.
    /// </summary>
    private async System.Threading.Tasks.Task DoRemoveTask(Guid task)
    {
      if (!showTasks)
      {
        return;
      }
      
      if (task == Guid.Empty)
      {
        return;
      }

      if (tasks != null)
      {
        var update = false;
        for (var i = 0; i < tasks.Count; )
        {
          var guid = tasks[i].Guid ?? Guid.Empty;
          if (guid == task)
          {
            tasks.RemoveAt(i);
            update = true;
          }
          else
          {
            i++;
          }
        }
        
        if (update && schedule != null)
        {
          firstVisibleDate = DateTime.MinValue;
          lastVisibleDate = DateTime.MaxValue;
          await RefreshSchedule();
        }
      }
      
      if (list != null && list.Elements != null)
      {
        await list.RemoveTask(task);
      }
    }
    #endregion
  }
}
