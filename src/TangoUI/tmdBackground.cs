/*
 * Keeps the layout, brushes and current values of a blood-pressure screen and paints them into the
 * shared offscreen buffer Program.FOffscreen, for the main numeric display and for a bar-graph
 * view of stored readings. Callers first pass Windows Forms labels to the SetTextInfo* methods,
 * which turn each label into a draw-text object, and set the graph and extra-info rectangles; most
 * drawing methods use these objects without null checks. Setters such as SetBpWithoutRedraw only
 * update text and brushes, while the Draw*, Redraw* and Redisplay* methods erase an area with
 * RefreshBackground and then paint it.
 */
using System;
using System.Drawing;
using ElsaFen;
using ElsaFen.BpControl;
using ElsaFen.Tango.Screen;
using TangoUI.Properties;

namespace TangoUI
{
    public class tmdBackground
    {
        /// <summary>
        /// Number of incoming heart-rate values that SetCurrentHeartRate discards after
        /// construction or after ResetCurrentHeartRate; FHeartRateInitializationCount starts at the
        /// same value 6 and counts down to 0.
        /// </summary>
        private const int cCountHeartRateDisplayDelay = 6;
        /// <summary>
        /// Starts as Black while FBpAlarmBrush starts null; SetBpAlarmColor builds a brush only
        /// when the color changes, so a first call with Black leaves FBpAlarmBrush null.
        /// </summary>
        private Color FBpAlarmColor = Color.Black;
        public Brush BrushBlue20;
        private Brush BrushWhite;
        private int FAlarmLimitHeartRateHigh;

        private int FAlarmLimitHeartRateLow;

        private Brush FBpAlarmBrush;

        private Brush FNormalHeartRateBrush;
        private int FHeartRateInitializationCount = 6;

        /// <summary>
        /// Cleared by HideDiastolicLabel; DrawSysDiaMapLabels still draws the diastolic label
        /// whenever the main form is not in graph BP display.
        /// </summary>
        private bool FIsDiastolicLabelVisible = true;

        /// <summary>
        /// Reading length limit checked by UpdateIntervalInfo and UpdateExternalManualInfo: 1 h 39
        /// min 59 s is 99 min 59 s, shown there as 99:59, and any longer reading is ended.
        /// </summary>
        private TimeSpan FMaxReadingDuration = new TimeSpan(1, 39, 59);

        /// <summary>
        /// Status message draw object; SetBpStatusText and DrawExtraInfoLabels read its Text
        /// without a null check, so SetTextInfoBpStatus has to run before them.
        /// </summary>
        private smiDrawTextObject FScreenStatusMessageObject;
        private Rectangle FExtraInfoBounds;
        /// <summary>
        /// Used by UpdateBoundsBpStatus, where it makes the status area 15 pixels narrower than the
        /// extra-info area.
        /// </summary>
        private int cCornerRadius = 15;

        /// <summary>
        /// Area within which the status message is right-aligned; rebuilt by UpdateBoundsBpStatus
        /// whenever the extra-info or graph rectangle changes.
        /// </summary>
        private Rectangle FBoundsMaxBpStatusMessage = new Rectangle();
        /// <summary>
        /// Latest heart rate received through SetCurrentHeartRate, kept apart from
        /// FDisplayedHeartRateReading, which is what the heart-rate field shows and what the alarm
        /// limits are checked against.
        /// </summary>
        private smiReadingValue FCurrentHeartRate = new smiReadingValue(smiBpReading.cLimitHeartRateLow,
                                                                        smiBpReading.cLimitHeartRateHigh);

        /// <summary>
        /// Normal and grayed brush pairs for the SpO2 and MAP label and value fields, swapped in by
        /// SetSpO2Connection and SetIsSysOnly.
        /// </summary>
        private Brush FBrushLabelMapSpO2Normal = new SolidBrush(tmdColors.Blue40);
        private Brush FBrushLabelMapSpO2Grayed = new SolidBrush(tmdColors.Slate80);
        private Brush FBrushDisplayMapSpO2Normal = new SolidBrush(Color.White);
        private Brush FBrushDisplayMapSpO2Grayed = new SolidBrush(tmdColors.Slate80);
        private smiDrawTextObject FDisplayAlarmSettings;
        private smiDrawTextObject FDisplayAlarmInfoLeftTop;
        private smiDrawTextObject FDisplayAlarmInfoLeftBottom;
        private smiDrawTextObject FDisplayAlarmInfoRightTop;
        private smiDrawTextObject FDisplayAlarmInfoRightBottom;
        private smiDrawTextObject FDisplaySystolic;
        private smiDrawTextObject FDisplayDiastolic;
        private smiDrawTextObject FDisplayDoubleProduct;
        private smiDrawTextObject FDisplayHeartRate;
        private smiDrawTextObject FDisplayMap;
        private smiDrawTextObject FDisplaySpO2;
        private smiDrawTextObject FDisplayCuffPressure;
        private smiDrawTextObject FDisplayUpCounter;
        private smiDrawTextObject FDisplayInterval;
        private smiDrawTextObject FDisplayDate;
        private smiDrawTextObject FDisplayTime;

        /// <summary>
        /// Copy of the last reading given to SetBpWithoutRedraw; RedrawBp, ResetCurrentHeartRate
        /// and the BpReading property read from it.
        /// </summary>
        private ElsaFen.BpControl.smiBpReading FBpReading = new smiBpReading();
        private bool FIsStatMode;
        private smiDrawTextObject FLabelGvSelectedDiastolic;
        private smiDrawTextObject FLabelGvSelectedHeartRate;
        internal smiDrawTextObject FLabelGvSelectedIndex;
        private smiDrawTextObject FLabelGvSelectedSystolic;
        private smiDrawTextObject FDisplayGvSelectedDiastolic;
        private smiDrawTextObject FDisplayGvSelectedHeartRate;
        private smiDrawTextObject FDisplayGvSelectedSystolic;
        private smiDrawTextObject FDisplayGvLegendDiastolic;
        private smiDrawTextObject FDisplayGvLegendSystolic;
        private smiDrawTextObject FDisplayGvUnitsGraphPressure;
        private smiDrawTextObject FLabelSystolic;
        private smiDrawTextObject FLabelDiastolic;
        private smiDrawTextObject FLabelHeartRate;
        private smiDrawTextObject FLabelDoubleProduct;
        private smiDrawTextObject FLabelMap;
        internal smiDrawTextObject FLabelSpO2;
        private smiDrawTextObject FLabelCuffPressure;
        private smiDrawTextObject FLabelGraphType;

        private smiDrawTextObject FLabelInterval;

        private Rectangle FGraphTempBounds = new Rectangle();
        private Rectangle FBpBounds = new Rectangle();
        /// <summary>
        /// -1 means no pressure has been set; the CuffPressure setter redraws only on change, so
        /// after ResetCuffPressure any other value is drawn.
        /// </summary>
        private int FCuffPressure = -1;
        /// <summary>
        /// Graph left and top stay -1 until SetGraphExtents; a negative left makes both
        /// RefreshGraphBackground overloads return without drawing.
        /// </summary>
        private int FGraphLeft = -1;
        private int FGraphTop = -1;
        /// <summary>
        /// Restarted on each heart rate that SetCurrentHeartRate accepts and stopped on reset or
        /// when a new reading is stored; exposed through TimerCurrentHeartRateReset.
        /// </summary>
        private smiTickCountTimer FTimerCurrentHeartRateReset = new smiTickCountTimer(2000);
        /// <summary>
        /// Heart-rate value currently shown; SetDisplayedHeartRateReadingValue sets it together
        /// with its alarm flag, while SetBpWithoutRedraw sets only its value.
        /// </summary>
        private smiReadingValue FDisplayedHeartRateReading = new smiReadingValue(smiBpReading.cLimitHeartRateLow,
                                                                                 smiBpReading.cLimitHeartRateHigh);
        /// <summary>
        /// Starts as not available, matching the grayed, disconnected SpO2 state the label starts
        /// in.
        /// </summary>
        private int FSpO2 = smiReading.cValueNotAvailable;
        /// <summary>
        /// Private copy of the heartbeat bitmap made by SetHeartBeatGraphic; while it is null,
        /// SetKSoundDetect fills a plain rectangle and SetGraphExtents places the default 30 by 30
        /// indicator.
        /// </summary>
        private Bitmap FBitmapHeartBeat;
        private Brush FBrushDisplaySysDiaNormal;
        private Brush FBrushDisplaySysDiaShrunk;
        private Font FFontSysDiaNormal;

        /// <summary>
        /// Fixed 72 by 64 areas at the top left of the screen, the alarm symbol first and the
        /// silence symbol directly to its right at x 72.
        /// </summary>
        private Rectangle FAlarmSymbolBounds = new Rectangle(0, 0, 72, 64);
        private Rectangle FSilenceSymbolBounds = new Rectangle(72, 0, 72, 64);
        private Rectangle FGraphBounds;
        private int FGraphHeight;
        private int FGraphWidth;
        private Rectangle FKSoundBounds;
        private Bitmap FStatModeIndicator;
        /// <summary>
        /// Number of bits of the ShowButtons mask that are examined, one per entry of
        /// FButtonBounds.
        /// </summary>
        private int cButtonCount = 6;
        /// <summary>
        /// Whole button strip, 12 pixels wide at x 788 and the full 480-pixel height; ShowButtons
        /// clears all of it before lighting pressed buttons.
        /// </summary>
        private Rectangle FAllButtonBounds = new Rectangle(788, 0, 12, 480);
        private Brush FButtonPressBrush = new SolidBrush(Color.Yellow);
        /// <summary>
        /// Indexed by button bit, not by screen position: bits 0 to 5 map to strips starting at y
        /// 160, 400, 320, 240, 0 and 80.
        /// </summary>
        private Rectangle[] FButtonBounds = new[]
            {
                new Rectangle(788, 160, 12, 80),
                new Rectangle(788, 400, 12, 80),
                new Rectangle(788, 320, 12, 80), 
                new Rectangle(788, 240, 12, 80), 
                new Rectangle(788, 0, 12, 80),
                new Rectangle(788, 80, 12, 80)};
        //
        //MOST INFO BELOW IS RE-DRAWN WHEN OSC FINISHES/!!!!!!!!!!
        //
        //for OSC mode.
        public Rectangle FOscTextRect = new Rectangle(-1, -1, -1, -1);
        //for OSC mode.
        public Rectangle FUnsureTextRect = new Rectangle(-1, -1, -1, -1);
        /// <summary>
        /// Texts drawn by DrawOscModeText, the large text on the upper line and the small text
        /// beneath it.
        /// </summary>
        private string FOscModeLargeText = tmdCommonText.NonExerciseModeTitle;
        private string FOscModeSmallText = tmdCommonText.PatientMustRemainStill;
        /// <summary>
        /// Created on first use by DrawOscModeText and DrawUnsureText and replaced with smaller
        /// fonts when the text is wider than the extra-info area allows.
        /// </summary>
        private Font FOscModeLargeFont;
        private Font FOscModeSmallFont;
        private Font FUnsureTextFont;
        //
        //Graph View Stuff:
        //     
        private smiDrawTextObject FBpGraphLabel;
        /// <summary>
        /// Pressure range of the graph's vertical axis; InitBpGraph replaces both values with ones
        /// snapped by GetGraphStepSize.
        /// </summary>
        private int FBpGraphMinPressure = 60;
        private int FBpGraphMaxPressure = 180;
        /// <summary>
        /// Pixel extents of the graph: x from 95 to 440, and y from 280 at the minimum pressure up
        /// to 88 at the maximum, so higher pressures are drawn higher on screen.
        /// </summary>
        private int FBpGraphMinX = 95;
        private int FBpGraphMaxX = 440;
        private int FBpGraphMinY = 280;
        private int FBpGraphMaxY = 88;
        /// <summary>
        /// Gap between horizontal grid lines in pressure units; GetGraphStepSize sets it to 10, 20
        /// or 25.
        /// </summary>
        private int FBpGraphPressureStepSize = 10;
        /// <summary>
        /// Selected indexes up to 10 fit on the first screen; GetDisplayIndex uses it to cap the
        /// slot index.
        /// </summary>
        private readonly int cMaxFirstScreenSelectedIndex = 10;
        /// <summary>
        /// Number of reading slots across the graph: 11 slots of 31 pixels cover 341 pixels, from x
        /// 95 to 436, inside FBpGraphMaxX.
        /// </summary>
        public readonly int cMaxBpScreenDisplayCount = 11;
        /// <summary>
        /// GetDisplayBaseReadingNumber aims to put the selected reading in slot 7 and lets it move
        /// at most to slot 10.
        /// </summary>
        private int cIdealSelectedDisplayIndex = 7;
        private int cMaxSelectedDisplayIndex = 10;
        private int FBpGraphItemSlotWidth = 31;
        private Pen FWhitePen = new Pen(Color.White);
        /// <summary>
        /// Reused by DrawBpGraphReadingHighlightTriangles for both triangles of each call, so the
        /// two fills there must run in order.
        /// </summary>
        private Point[] FBpGraphSelectedTriangle = new Point[3];

        #region read/write properties

        public int AlarmLimitHeartRateHigh
        {
            set { FAlarmLimitHeartRateHigh = value; }
            get { return FAlarmLimitHeartRateHigh; }
        }

        public int AlarmLimitHeartRateLow
        {
            set { FAlarmLimitHeartRateLow = value; }
            get { return FAlarmLimitHeartRateLow; }
        }

        public Brush BpAlarmBrush
        {
            get { return FBpAlarmBrush; }
        }

        /// <summary>
        /// if the status message object is not available, use the extrainfo bounds,
        ///    since all statusmessages are drawn there
        /// </summary>
        public Rectangle StatusMessageBounds
        {
            get
            {
                if (FScreenStatusMessageObject != null)
                    return FScreenStatusMessageObject.Bounds;
                return ExtraInfoBounds;
            }
        }
        /// <summary>
        /// Rebuilds the alarm brush only when the color differs. Value fields that
        /// SetBpWithoutRedraw already gave the old brush keep it until the next reading is stored.
        /// </summary>
        public void SetBpAlarmColor(Color aAlarmColor)
        {
            if (aAlarmColor != FBpAlarmColor)
            {
                FBpAlarmColor = aAlarmColor;
                FBpAlarmBrush = tmdDrawingSupport.GetBrushFromColor(aAlarmColor);
            }
        }
        /// <summary>
        /// Must run before SetBpStatusText or DrawExtraInfoLabels; until then StatusMessageBounds
        /// falls back to ExtraInfoBounds.
        /// </summary>
        public void SetTextInfoBpStatus(System.Windows.Forms.Label aLabel)
        {
            FScreenStatusMessageObject = tmdDrawingSupport.MakeNewDrawTextObject(aLabel);
        }


        public Brush BrushDisplaySysDiaNormal
        {
            set { FBrushDisplaySysDiaNormal = value; }
            get { return FBrushDisplaySysDiaNormal; }
        }

        public Brush BrushDisplaySysDiaShrunk
        {
            set { FBrushDisplaySysDiaShrunk = value; }
            get { return FBrushDisplaySysDiaShrunk; }
        }

        public smiDrawTextObject DisplayDiastolic
        {
            set { FDisplayDiastolic = value; }
            get { return FDisplayDiastolic; }
        }

        public smiDrawTextObject DisplayInterval
        {
            set { FDisplayInterval = value; }
            get { return FDisplayInterval; }
        }

        public smiDrawTextObject DisplaySystolic
        {
            set { FDisplaySystolic = value; }
            get { return FDisplaySystolic; }
        }
        public Rectangle ExtraInfoBounds
        {
            get
            {
                return FExtraInfoBounds;
            }

            // Setting the area also recomputes the status-message area, which depends on both this
            // rectangle and the graph rectangle; a zero-width value leaves that area unchanged.
            set
            {
                FExtraInfoBounds = value;
                UpdateBoundsBpStatus();
            }
        }

        /// <summary>
        /// Fills the graph view's index, systolic, diastolic and heart-rate or double-product
        /// fields for one reading, plus the reading's error text when Unsure is non-zero. Each
        /// field's background is refreshed before it is drawn, so shorter new text leaves no trace
        /// of the old.
        /// </summary>
        public void DrawGraphTextSelectedBp(int aIndex, smiBpReading aBp)
        {
            FLabelGvSelectedIndex.Text = aIndex.ToString();
            Program.FOffscreen.RefreshBackground(FLabelGvSelectedIndex.Bounds);
            tmdDrawingSupport.DrawLabel(FLabelGvSelectedIndex);
            FDisplayGvSelectedSystolic.Text = aBp.SystolicReading.ToString();
            Program.FOffscreen.RefreshBackground(FDisplayGvSelectedSystolic.Bounds);
            if (aBp.SystolicReading.IsAlarmed)
                tmdDrawingSupport.DrawLabel(FDisplayGvSelectedSystolic, FBpAlarmBrush);
            else
                tmdDrawingSupport.DrawLabel(FDisplayGvSelectedSystolic);
            // The diastolic background is cleared before its text is emptied, so the old value
            // disappears even when nothing new is drawn.
            Program.FOffscreen.RefreshBackground(FDisplayGvSelectedDiastolic.Bounds);
            FDisplayGvSelectedDiastolic.Text = String.Empty;
            // For a systolic-only reading the field stays empty and is not drawn, so only the
            // cleared background shows.
            if (!aBp.IsSysOnly)
            {
                FDisplayGvSelectedDiastolic.Text = aBp.DiastolicReading.ToString();
                if (aBp.DiastolicReading.IsAlarmed)
                    tmdDrawingSupport.DrawLabel(FDisplayGvSelectedDiastolic, FBpAlarmBrush);
                else
                    tmdDrawingSupport.DrawLabel(FDisplayGvSelectedDiastolic);
            }
            //
            //Display Heart Rate or Double Product
            Program.FOffscreen.RefreshBackground(FDisplayGvSelectedHeartRate.Bounds);
            // Compares the setting's current text with the double-product caption; the double
            // product is alarm-colored when either heart rate or systolic is alarmed, since both
            // feed the product.
            if (tmdCommonText.GraphDisplayDoubleProduct ==Program.FAppSettings.FGraphDisplayHrOrDp.CurrentValueText)
            {
                FDisplayGvSelectedHeartRate.Text = GetDoubleProductTextFromBpReading(aBp);
                if (aBp.HeartRateReading.IsAlarmed || aBp.SystolicReading.IsAlarmed)
                    tmdDrawingSupport.DrawLabel(FDisplayGvSelectedHeartRate, FBpAlarmBrush);
                else
                    tmdDrawingSupport.DrawLabel(FDisplayGvSelectedHeartRate);
            }
            else
            {
                FDisplayGvSelectedHeartRate.Text = aBp.HeartRateReading.ToString();
                if (aBp.HeartRateReading.IsAlarmed)
                    tmdDrawingSupport.DrawLabel(FDisplayGvSelectedHeartRate, FBpAlarmBrush);
                else
                    tmdDrawingSupport.DrawLabel(FDisplayGvSelectedHeartRate);
            }
            // Error text goes in a strip at the top from x 145 to 430, 30 pixels high, centered on
            // x 285.
            Rectangle lBounds = new Rectangle(145, 0, 285, 30);
            Program.FOffscreen.RefreshBackground(lBounds);
            int lMiddlePoint = 285;
            if (aBp.Unsure != 0)
            {
                // Half the size of the date font, so two lines fit in the 30-pixel strip.
                Font unsureFont =
                    new Font(FDisplayDate.Font.Name, FDisplayDate.Font.Size/2, FDisplayDate.Font.Style);
                String completeString = Program.FMainForm.GetBpErrorCodeText(aBp.Unsure,aBp.IsDka);
                String lFirstHalf, lSecondHalf;
                // The error text is split at the space nearest its middle into two lines.
                SplitStringInHalf(completeString, out lFirstHalf, out lSecondHalf);
                SizeF lFHSize = Program.FOffscreen.FBufferGraphics.MeasureString(lFirstHalf, unsureFont);
                SizeF lSHSize = Program.FOffscreen.FBufferGraphics.MeasureString(lSecondHalf, unsureFont);
                Brush lUnsureBrush = tmdDrawingSupport.GetBrushFromColor(FBpAlarmColor);
                Program.FOffscreen.FBufferGraphics.DrawString(lFirstHalf, unsureFont, lUnsureBrush,
                                                              lMiddlePoint - lFHSize.Width / 2,
                                                              lBounds.Top);
                Program.FOffscreen.FBufferGraphics.DrawString(lSecondHalf, unsureFont, lUnsureBrush,
                                                              lMiddlePoint - lSHSize.Width / 2,
                                                              lBounds.Top + lFHSize.Height + 1);
                tmdDrawingSupport.ReleaseBrush(ref lUnsureBrush);
            }
        }

        /// <summary>
        /// Redraws the cuff pressure units label, whose text SetPressureUnitText changes.
        /// </summary>
        public void RedisplayPressureUnits()
        {
            tmdDrawingSupport.DrawLabel(FLabelCuffPressure);
        }
        /// <summary>
        /// Draws the three selected-reading values again with their current text and brushes,
        /// without clearing their backgrounds first.
        /// </summary>
        public void RedisplayGraphSelectedBp()
        {
            tmdDrawingSupport.DrawLabel(FDisplayGvSelectedSystolic);
            tmdDrawingSupport.DrawLabel(FDisplayGvSelectedDiastolic);
            tmdDrawingSupport.DrawLabel(FDisplayGvSelectedHeartRate);
        }

        /// <summary>
        /// True paints the four corner alarm fields; false paints only the single summary field.
        /// </summary>
        public void DrawAlarmSettings(bool aWantAllSettings)
        {
            if (aWantAllSettings)
            {
                tmdDrawingSupport.DrawLabel(FDisplayAlarmInfoLeftTop);
                tmdDrawingSupport.DrawLabel(FDisplayAlarmInfoLeftBottom);
                tmdDrawingSupport.DrawLabel(FDisplayAlarmInfoRightTop);
                tmdDrawingSupport.DrawLabel(FDisplayAlarmInfoRightBottom);
            }
            else
                tmdDrawingSupport.DrawLabel(FDisplayAlarmSettings);
        }
        /// <summary>
        /// The Display* properties and the SetTextInfo* methods write the same alarm fields, so
        /// whichever runs last decides what DrawAlarmSettings paints.
        /// </summary>
        public void SetTextInfoAlarmSettings(System.Windows.Forms.Label aDisplayLabel)
        {
            FDisplayAlarmSettings = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayLabel, FDisplayAlarmSettings);
        }
        public smiDrawTextObject DisplayAlarmSettingsOff
        {
            set { FDisplayAlarmSettings = value; }
            get { return FDisplayAlarmSettings; }
        }
        public void SetTextInfoAlarmInfoLeftTop(System.Windows.Forms.Label aDisplayLabel)
        {
            FDisplayAlarmInfoLeftTop = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayLabel, FDisplayAlarmInfoLeftTop);
        }

        public smiDrawTextObject DisplayAlarmInfoLeftTop
        {
            set { FDisplayAlarmInfoLeftTop = value; }
            get { return FDisplayAlarmInfoLeftTop; }
        }

        public void SetTextInfoAlarmInfoLeftBottom(System.Windows.Forms.Label aDisplayLabel)
        {
            FDisplayAlarmInfoLeftBottom = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayLabel,
                                                                                  FDisplayAlarmInfoLeftBottom);
        }

        public smiDrawTextObject DisplayAlarmInfoLeftBottom
        {
            set { FDisplayAlarmInfoLeftBottom = value; }
            get { return FDisplayAlarmInfoLeftBottom; }
        }

        public void SetTextInfoAlarmInfoRightTop(System.Windows.Forms.Label aDisplayLabel)
        {
            FDisplayAlarmInfoRightTop = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayLabel,
                                                                                FDisplayAlarmInfoRightTop);
        }

        public smiDrawTextObject DisplayAlarmInfoRightTop
        {
            set { FDisplayAlarmInfoRightTop = value; }
            get { return FDisplayAlarmInfoRightTop; }
        }

        public void SetTextInfoAlarmInfoRightBottom(System.Windows.Forms.Label aDisplayLabel)
        {
            FDisplayAlarmInfoRightBottom = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayLabel,
                                                                                   FDisplayAlarmInfoRightBottom);
        }

        public smiDrawTextObject DisplayAlarmInfoRightBottom
        {
            set { FDisplayAlarmInfoRightBottom = value; }
            get { return FDisplayAlarmInfoRightBottom; }
        }

        /// <summary>
        /// The systolic, diastolic and heart-rate setters recompute BpBounds, because it is derived
        /// from those three fields.
        /// </summary>
        public void SetTextInfoValueSystolic(System.Windows.Forms.Label aLabel)
        {
            FDisplaySystolic = tmdDrawingSupport.MakeNewDrawTextObject(aLabel, FDisplaySystolic);
            UpdateBpBounds();
        }

        public void SetTextInfoValueDiastolic(System.Windows.Forms.Label aLabel)
        {
            FDisplayDiastolic = tmdDrawingSupport.MakeNewDrawTextObject(aLabel, FDisplayDiastolic);
            UpdateBpBounds();
        }

        public void SetTextInfoValueDoubleProduct(System.Windows.Forms.Label aDisplayDoubleProduct)
        {
            FDisplayDoubleProduct = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayDoubleProduct,
                                                                            FDisplayDoubleProduct);
        }

        /// <summary>
        /// Also remembers the label's brush as the normal heart-rate brush before recomputing
        /// BpBounds.
        /// </summary>
        public void SetTextInfoValueHeartRate(System.Windows.Forms.Label aDisplayHeartRate)
        {
            FDisplayHeartRate = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayHeartRate, FDisplayHeartRate);
            FNormalHeartRateBrush = FDisplayHeartRate.Brush;
            UpdateBpBounds();
        }

        /// <summary>
        /// Ignored until SetTextInfoValueMap has created the MAP field.
        /// </summary>
        public void SetTextBrushValueMap(Brush aBrush)
        {
            if (FDisplayMap != null)
                FDisplayMap.Brush = aBrush;
        }
        public void SetTextInfoValueMap(System.Windows.Forms.Label aDisplayMap)
        {
            FDisplayMap = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayMap, FDisplayMap);
        }

        public void SetTextInfoValueSpO2(System.Windows.Forms.Label aDisplaySpO2)
        {
            FDisplaySpO2 = tmdDrawingSupport.MakeNewDrawTextObject(aDisplaySpO2, FDisplaySpO2);
        }

        public void SetTextInfoValueCuffPressure(System.Windows.Forms.Label aDisplayCuffPressure)
        {
            FDisplayCuffPressure = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayCuffPressure,
                                                                           FDisplayCuffPressure);
        }

        public void SetTextInfoValueUpCounter(System.Windows.Forms.Label aDisplayUpCounter)
        {
            FDisplayUpCounter = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayUpCounter, FDisplayUpCounter);
        }

        public void SetTextInfoValueInterval(System.Windows.Forms.Label aDisplayInterval)
        {
            FDisplayInterval = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayInterval, FDisplayInterval);
        }

        public void SetTextInfoValueDate(System.Windows.Forms.Label aDisplayDate)
        {
            FDisplayDate = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayDate, FDisplayDate);
        }

        public void SetTextInfoValueTime(System.Windows.Forms.Label aDisplayTime)
        {
            FDisplayTime = tmdDrawingSupport.MakeNewDrawTextObject(aDisplayTime, FDisplayTime);
        }

        public void SetTextInfoLabelSystolic(System.Windows.Forms.Label aLabelSystolic)
        {
            FLabelSystolic = tmdDrawingSupport.MakeNewDrawTextObject(aLabelSystolic);
        }

        public void SetTextInfoLabelGvSelectedDiastolic(System.Windows.Forms.Label aLabel)
        {
            FLabelGvSelectedDiastolic = tmdDrawingSupport.MakeNewDrawTextObject(aLabel);
        }

        /// <summary>
        /// Only erases the label area; DrawSysDiaMapLabels then skips the label while the main form
        /// is in graph BP display.
        /// </summary>
        public void HideDiastolicLabel()
        {
            FIsDiastolicLabelVisible = false;
            Program.FOffscreen.RefreshBackground(FLabelDiastolic.Bounds);
        }

        /// <summary>
        /// Draws at once only when the main form is the current form; otherwise the label appears
        /// with the next DrawLabels.
        /// </summary>
        public void ShowDiastolicLabel()
        {
            FIsDiastolicLabelVisible = true;
            if (Program.FMainForm == Program.FCurrentForm)
                tmdDrawingSupport.DrawLabel(FLabelDiastolic);
        }

        public void SetTextInfoLabelGvSelectedHeartRate(System.Windows.Forms.Label aLabel)
        {
            FLabelGvSelectedHeartRate = tmdDrawingSupport.MakeNewDrawTextObject(aLabel);
        }

        /// <summary>
        /// Ignored until SetTextInfoLabelGvSelectedHeartRate has run; the new text shows on the
        /// next DrawGraphLabels.
        /// </summary>
        public void SetLabelTextGraphViewSelectedHeartRate(String aText)
        {
            if (FLabelGvSelectedHeartRate != null)
                FLabelGvSelectedHeartRate.Text = aText;
        }

        /// <summary>
        /// Clears the form label first so the created field starts empty; DrawGraphTextSelectedBp
        /// later fills it with the selected index.
        /// </summary>
        public void SetTextInfoLabelGvSelectedIndex(System.Windows.Forms.Label aLabel)
        {
            aLabel.Text = String.Empty;
            FLabelGvSelectedIndex = tmdDrawingSupport.MakeNewDrawTextObject(aLabel);
        }

        public void SetTextInfoLabelGvSelectedSystolic(System.Windows.Forms.Label aLabel)
        {
            FLabelGvSelectedSystolic = tmdDrawingSupport.MakeNewDrawTextObject(aLabel);
        }

        public void SetTextInfoValueGvSelectedDiastolic(System.Windows.Forms.Label aDisplay)
        {
            FDisplayGvSelectedDiastolic = tmdDrawingSupport.MakeNewDrawTextObject(aDisplay, FDisplayGvSelectedDiastolic);
        }

        public void SetTextInfoValueGvSelectedHeartRate(System.Windows.Forms.Label aDisplay)
        {
            FDisplayGvSelectedHeartRate = tmdDrawingSupport.MakeNewDrawTextObject(aDisplay, FDisplayGvSelectedHeartRate);
        }

        public void SetTextInfoValueGvSelectedSystolic(System.Windows.Forms.Label aDisplay)
        {
            FDisplayGvSelectedSystolic = tmdDrawingSupport.MakeNewDrawTextObject(aDisplay, FDisplayGvSelectedSystolic);
        }

        public void SetTextInfoValueGvLegendDiastolic(System.Windows.Forms.Label aDisplay)
        {
            FDisplayGvLegendDiastolic = tmdDrawingSupport.MakeNewDrawTextObject(aDisplay, FDisplayGvLegendDiastolic);
        }

        public void SetTextInfoValueGvLegendSystolic(System.Windows.Forms.Label aDisplay)
        {
            FDisplayGvLegendSystolic = tmdDrawingSupport.MakeNewDrawTextObject(aDisplay, FDisplayGvLegendSystolic);
        }

        public void SetTextInfoValueGvUnitsGraphPressure(System.Windows.Forms.Label aDisplay)
        {
            FDisplayGvUnitsGraphPressure = tmdDrawingSupport.MakeNewDrawTextObject(aDisplay,
                                                                                   FDisplayGvUnitsGraphPressure);
        }
        /// <summary>
        /// Writes the pressure unit into the graph units label and the cuff pressure label and
        /// picks the double-product caption for mmHg or kPa. A full background refresh, which
        /// repaints all labels, runs only when the main form is current. All three label objects
        /// must already exist.
        /// </summary>
        public void SetPressureUnitText()
        {
            FDisplayGvUnitsGraphPressure.Text = smiPressureSupport.PressureUnitText;
            FLabelCuffPressure.Text = smiPressureSupport.PressureUnitText;
            if(smiPressureSupport.IsPressureMmHg)
                FLabelDoubleProduct.Text = tmdCommonText.DoubleProductMmHg;
            else
                FLabelDoubleProduct.Text = tmdCommonText.DoubleProductKPa;
            if (Program.FMainForm == Program.FCurrentForm)
                RefreshBackground();
        }
        public void SetTextInfoLabelDiastolic(System.Windows.Forms.Label aLabelDiastolic)
        {
            FLabelDiastolic = tmdDrawingSupport.MakeNewDrawTextObject(aLabelDiastolic, FLabelDiastolic);
        }

        public void SetTextInfoLabelHeartRate(System.Windows.Forms.Label aLabelHeartRate)
        {
            FLabelHeartRate = tmdDrawingSupport.MakeNewDrawTextObject(aLabelHeartRate, FLabelHeartRate);
        }

        public void SetTextInfoLabelDoubleProduct(System.Windows.Forms.Label aLabelDoubleProduct)
        {
            FLabelDoubleProduct = tmdDrawingSupport.MakeNewDrawTextObject(aLabelDoubleProduct, FLabelDoubleProduct);
        }

        public void SetTextInfoLabelMap(System.Windows.Forms.Label aLabelMap)
        {
            FLabelMap = tmdDrawingSupport.MakeNewDrawTextObject(aLabelMap, FLabelMap);
        }

        /// <summary>
        /// Brushes change before SpO2 is set because the SpO2 setter redraws the value with the
        /// field's brush; if SpO2 already holds the target value, nothing is redrawn.
        /// </summary>
        public void SetSpO2Connection(bool aIsConnected)
        {
            if (aIsConnected)
            {
                FLabelSpO2.Brush = FBrushLabelMapSpO2Normal;
                FDisplaySpO2.Brush = FBrushDisplayMapSpO2Normal;
                SpO2 = smiReading.cValueUndefined;
            }
            else
            {
                FLabelSpO2.Brush = FBrushLabelMapSpO2Grayed;
                FDisplaySpO2.Brush = FBrushDisplayMapSpO2Grayed;
                SpO2 = smiReading.cValueNotAvailable;
            }
        }

        /// <summary>
        /// The new label starts in the grayed color, matching the disconnected SpO2 state.
        /// </summary>
        public void SetTextInfoLabelSpO2(System.Windows.Forms.Label aLabelSpO2)
        {
            FLabelSpO2 = tmdDrawingSupport.MakeNewDrawTextObject(aLabelSpO2, FLabelSpO2);
            FLabelSpO2.Brush = new SolidBrush(tmdColors.Slate80);
        }

        public void SetTextInfoLabelCuffPressure(System.Windows.Forms.Label aLabelCuffPressure)
        {
            FLabelCuffPressure = tmdDrawingSupport.MakeNewDrawTextObject(aLabelCuffPressure, FLabelCuffPressure);
        }
        public void SetTextInfoLabelGraphType(System.Windows.Forms.Label aLabelGraphType)
        {
            FLabelGraphType = tmdDrawingSupport.MakeNewDrawTextObject(aLabelGraphType);
        }
        /// <summary>
        /// Does nothing until SetTextInfoLabelGraphType has run; otherwise clears the label area
        /// and draws the new text at once.
        /// </summary>
        public void SetRealTimeGraphType(String aGraphType)
        {
            if(FLabelGraphType == null)
                return;
            FLabelGraphType.Text = aGraphType;
            Program.FOffscreen.RefreshBackground(FLabelGraphType);
            tmdDrawingSupport.DrawLabel(FLabelGraphType);
        }
        public void SetTextInfoLabelInterval(System.Windows.Forms.Label aLabelInterval)
        {
            FLabelInterval = tmdDrawingSupport.MakeNewDrawTextObject(aLabelInterval);
        }

        #endregion

        /// <summary>
        /// initializes graph view related properties
        /// </summary>
        public tmdBackground()
        {
            // No fields are set up yet, so FBpBounds stays empty, and with FGraphLeft at -1 the
            // indicator square is (-31, -1, 30, 30) until SetGraphExtents or SetHeartBeatGraphic
            // moves it.
            UpdateBpBounds();
            int lDiameter = 30;
            FKSoundBounds = new Rectangle(FGraphLeft - lDiameter,
                                          FGraphTop,
                                          lDiameter,
                                          lDiameter);
            BrushBlue20 = new SolidBrush(tmdColors.Blue20);
            BrushWhite = new SolidBrush(Color.White);
            //
            //Graph View Stuff:
            //
            FBpGraphSelectedTriangle[0] = new Point();
            FBpGraphSelectedTriangle[1] = new Point();
            FBpGraphSelectedTriangle[2] = new Point();
            //
            //END graph view intializations
        }

        /// <summary>
        /// Union of the systolic, diastolic and heart-rate field bounds, read through BpBounds;
        /// when neither systolic nor diastolic exists, the previous value is kept and the
        /// heart-rate bounds are added to it.
        /// </summary>
        public void UpdateBpBounds()
        {
            if (FDisplaySystolic != null && FDisplayDiastolic != null)
                FBpBounds = Rectangle.Union(FDisplaySystolic.Bounds, FDisplayDiastolic.Bounds);
            else if (FDisplaySystolic != null)
                FBpBounds = FDisplaySystolic.Bounds;
            else if (FDisplayDiastolic != null)
                FBpBounds = FDisplayDiastolic.Bounds;
            if (FDisplayHeartRate != null)
            {
                FBpBounds = Rectangle.Union(FBpBounds, FDisplayHeartRate.Bounds);
            }
        }

        /// <summary>
        /// Takes one clock reading so that date and time agree, then refreshes and draws each field
        /// in turn.
        /// </summary>
        public void UpdateDateTime()
        {
            DateTime lDateTime = DateTime.Now;
            FDisplayDate.Text = Program.DateToString(lDateTime.Date, Program.FDateDisplayFormat);
            FDisplayTime.Text = lDateTime.ToString(Program.FTimeDisplayFormat);
            Program.FOffscreen.RefreshBackground(FDisplayDate);
            tmdDrawingSupport.DrawLabel(FDisplayDate);
            Program.FOffscreen.RefreshBackground(FDisplayTime);
            tmdDrawingSupport.DrawLabel(FDisplayTime);
        }

        ~tmdBackground()
        {
        }

        /// <summary>
        /// Fills in a 50-point sans-serif font and a white brush only where none has been set,
        /// keeping anything given earlier through SetFontSysDia or BrushDisplaySysDiaNormal.
        /// </summary>
        public void CheckDrawingSetup()
        {
            FontFamily lFamily = FontFamily.GenericSansSerif;
            if (FFontSysDiaNormal == null)
                FFontSysDiaNormal = new Font(lFamily.Name, 50, FontStyle.Regular);
            if (FBrushDisplaySysDiaNormal == null)
                FBrushDisplaySysDiaNormal = new SolidBrush(Color.White);
        }

        /// <summary>
        /// An out-of-range heart rate blinks: the alarm brush is used on odd values of the main
        /// form's second counter and the normal brush on even ones, e.g. second 7 alarm, second 8
        /// normal. An alarmed but in-range value uses the alarm brush steadily.
        /// </summary>
        public void DrawHeartRate()
        {
            Program.FOffscreen.RefreshBackground(FDisplayHeartRate);
            if (FDisplayedHeartRateReading.FIsOutOfRange)
            {
                bool lWantInvertedDisplay = false;
                if (Program.FMainForm != null)
                    lWantInvertedDisplay = ((Program.FMainForm.FBpScreenSecondCount & 1) != 0);
                if (lWantInvertedDisplay)
                    tmdDrawingSupport.DrawLabel(FDisplayHeartRate, FBpAlarmBrush);
                else
                    tmdDrawingSupport.DrawLabel(FDisplayHeartRate);
            }
            else if (FDisplayedHeartRateReading.IsAlarmed)
                tmdDrawingSupport.DrawLabel(FDisplayHeartRate, FBpAlarmBrush);
            else
                tmdDrawingSupport.DrawLabel(FDisplayHeartRate);
        }

        /// <summary>
        /// Stores the value, sets the alarm flag from the clamped value and redraws. A limit of 0
        /// or less disables that side; with a high limit of 120 and a low limit of 40, rates of 120
        /// or 40 alarm, while 41 to 119 do not.
        /// </summary>
        protected void SetDisplayedHeartRateReadingValue(int aHeartRate)
        {
            bool lAlarm = false;
            FDisplayedHeartRateReading.Value = aHeartRate;
            if ((FAlarmLimitHeartRateHigh > 0) && (FDisplayedHeartRateReading.ClampedValue >= FAlarmLimitHeartRateHigh))
                lAlarm = true;
            if ((FAlarmLimitHeartRateLow > 0) && (FDisplayedHeartRateReading.ClampedValue <= FAlarmLimitHeartRateLow))
                lAlarm = true;
            FDisplayedHeartRateReading.IsAlarmed = lAlarm;
            FDisplayHeartRate.Text = FDisplayedHeartRateReading.ToString();
            DrawHeartRate();
        }

        /// <summary>
        /// Draws the graph type, then either the stat mode bitmap at the extra-info top left or the
        /// interval label and value, and finally any status message as white text on a box filled
        /// with the message object's brush.
        /// </summary>
        public void DrawExtraInfoLabels()
        {
            tmdDrawingSupport.DrawLabel(FLabelGraphType);
            if (FIsStatMode)
            {
                if (FStatModeIndicator != null)
                {
                    Program.FOffscreen.FBufferGraphics.DrawImage(FStatModeIndicator, FExtraInfoBounds.Left, FExtraInfoBounds.Top);
                }
            }
            else
            {
                tmdDrawingSupport.DrawLabel(FLabelInterval);
                tmdDrawingSupport.DrawLabel(FDisplayInterval);
            }
            if (String.Empty != FScreenStatusMessageObject.Text)
            {
                Program.FOffscreen.FBufferGraphics.FillRectangle(FScreenStatusMessageObject.Brush, FScreenStatusMessageObject.FBounds);
                Brush lWhiteBrush = tmdDrawingSupport.GetBrushFromColor(Color.White);
                Program.FOffscreen.FBufferGraphics.DrawString(FScreenStatusMessageObject.Text, FScreenStatusMessageObject.Font,
                                         lWhiteBrush, FScreenStatusMessageObject.Bounds.X, FScreenStatusMessageObject.Bounds.Y);
                tmdDrawingSupport.ReleaseBrush(ref lWhiteBrush);
            }
        }


        /// <summary>
        /// Only sets text and bounds; the message is painted by DrawExtraInfoLabels. Clearing a
        /// message that was shown asks the main form to clear it and erases its box.
        /// </summary>
        public void SetBpStatusText(String aText)
        {
            if (String.IsNullOrEmpty(aText))
            {
                if(String.Empty != FScreenStatusMessageObject.Text)
                {
                    if (Program.FMainForm != null)
                        Program.FMainForm.IsNeedClearStatusMessage = true;
                }
                 FScreenStatusMessageObject.Text = String.Empty;
                 Program.FOffscreen.RefreshBackground(FScreenStatusMessageObject.FBounds);

            }
            else
            {
                // Two spaces pad each side; the box takes the measured width and is right-aligned
                // in FBoundsMaxBpStatusMessage, e.g. a right edge of 780 and width 200 give x 580,
                // with that area's top and height.
                FScreenStatusMessageObject.Text = "  " + aText + "  ";
                SizeF msgSize = Program.FOffscreen.FBufferGraphics.MeasureString(FScreenStatusMessageObject.Text, FScreenStatusMessageObject.Font);
                FScreenStatusMessageObject.FBounds.Y = FBoundsMaxBpStatusMessage.Y;
                FScreenStatusMessageObject.FBounds.Height = FBoundsMaxBpStatusMessage.Height;
                FScreenStatusMessageObject.FBounds.Width = (int)msgSize.Width;
                FScreenStatusMessageObject.FBounds.X = FBoundsMaxBpStatusMessage.Right - FScreenStatusMessageObject.Bounds.Width;
            }

        }


        public void DrawGraphLabels()
        {
            tmdDrawingSupport.DrawLabel(FLabelGvSelectedIndex);
            tmdDrawingSupport.DrawLabel(FLabelGvSelectedSystolic);
            tmdDrawingSupport.DrawLabel(FLabelGvSelectedDiastolic);
            tmdDrawingSupport.DrawLabel(FLabelGvSelectedHeartRate);
        }

        /// <summary>
        /// The diastolic label is skipped only while it is hidden and the main form is in graph BP
        /// display.
        /// </summary>
        public void DrawSysDiaMapLabels()
        {
            tmdDrawingSupport.DrawLabel(FLabelSystolic);
            if (FIsDiastolicLabelVisible || !Program.FMainForm.IsGraphMainBpDisplay)
                tmdDrawingSupport.DrawLabel(FLabelDiastolic);

            tmdDrawingSupport.DrawLabel(FLabelMap);
        }

        /// <summary>
        /// Paints every label of the main display in order, ending with the extra-info labels and
        /// the date and time, which read the clock again.
        /// </summary>
        public void DrawLabels()
        {
            DrawSysDiaMapLabels();
            tmdDrawingSupport.DrawLabel(FLabelHeartRate);
            tmdDrawingSupport.DrawLabel(FLabelDoubleProduct);
            tmdDrawingSupport.DrawLabel(FLabelSpO2);
            tmdDrawingSupport.DrawLabel(FLabelCuffPressure);
            DrawExtraInfoLabels();
            UpdateDateTime();
        }

        /// <summary>
        /// Erases a band with the extra-info area's left and width and the graph's top and height;
        /// does nothing before SetGraphExtents has given a non-negative left.
        /// </summary>
        public void RefreshGraphBackground()
        {
            if (FGraphLeft < 0)
            {
                return;
            }
            Rectangle lGraphBounds = new Rectangle(FExtraInfoBounds.Left, FGraphBounds.Top,
                                                   FExtraInfoBounds.Width, FGraphBounds.Height);
            Program.FOffscreen.RefreshBackground(lGraphBounds);
        }

        /// <summary>
        /// Erases a vertical band of the graph; only X and width change, so the band keeps the
        /// graph's top and height from SetGraphExtents.
        /// </summary>
        public void RefreshGraphBackground(int aLeft, int aWidth)
        {
            if (FGraphLeft < 0)
            {
                return;
            }
            FGraphTempBounds.X = aLeft;
            FGraphTempBounds.Width = aWidth;
            Program.FOffscreen.RefreshBackground(FGraphTempBounds);
        }

        /// <summary>
        /// Stores a reading and prepares text and brushes for the value fields without drawing;
        /// SetBp adds the redraw. The caller's reading has IsNew cleared before it is copied.
        /// </summary>
        public void SetBpWithoutRedraw(smiBpReading aBp)
        {
            // Captured before the copy overwrites FBpReading.
            bool lIsPriorReadingSysOnly = FBpReading.IsSysOnly;

            aBp.IsNew = false;
            FBpReading.Copy(aBp);

            FDisplaySystolic.Text = FBpReading.SystolicReading.ToString();
            FDisplayDoubleProduct.Text = String.Empty;
            // Systolic uses the alarm brush when it is alarmed, out of range or flagged for a
            // systolic drop.
            if(aBp.SystolicReading.IsAlarmed || aBp.SystolicReading.IsOutOfRange || aBp.IsAlarmSystolicDrop)
                FDisplaySystolic.Brush = FBpAlarmBrush;
            else
                FDisplaySystolic.Brush = FBrushDisplaySysDiaNormal;
            // A systolic-only reading, or a zero diastolic right after a systolic-only one, shows
            // diastolic and MAP as not available; in that case the diastolic brush keeps whatever
            // it had.
            if (aBp.IsSysOnly ||
                (lIsPriorReadingSysOnly && (aBp.DiastolicReading.Value == 0)))
            {
                FBpReading.Diastolic = smiReading.cValueNotAvailable;
                FBpReading.Map       = smiReading.cValueNotAvailable;
            }
            else if (aBp.DiastolicReading.IsAlarmed || aBp.DiastolicReading.IsOutOfRange)
            {
                    FDisplayDiastolic.Brush = FBpAlarmBrush;
            }
            else
            {
                FDisplayDiastolic.Brush = FBrushDisplaySysDiaNormal;
            }

            FDisplayMap.Text = FBpReading.MapReading.ToString();
            FDisplayDiastolic.Text = FBpReading.DiastolicReading.ToString();
            // The displayed heart rate switches to the reading's value and the live-beat timer
            // stops; only the value is set here, so the displayed reading's alarm flag is not
            // recomputed.
            FTimerCurrentHeartRateReset.StopTiming(false);
            FDisplayedHeartRateReading.Value = aBp.HeartRateReading.Value;
            FDisplayHeartRate.Text = FDisplayedHeartRateReading.ToString();
            // Double-product text is rebuilt from the stored copy; the product uses only systolic
            // and heart rate, so clearing diastolic above does not affect it.
            ResetDoubleProductText(FBpReading);
            FBpReading.IsNew = false;
        }
        /// <summary>
        /// Returns the undefined-value text when systolic or heart rate is out of range or either
        /// raw value is 0 or less; otherwise the formatted product.
        /// </summary>
        public String GetDoubleProductTextFromBpReading(smiBpReading aBpReading)
        {
            String lDoubleProductText = smiReading.sTextValueUndefined;
            //
            //If the reading is out-of-range, we cannot display a valid double product
            if (aBpReading.SystolicReading.IsOutOfRange ||
                aBpReading.HeartRateReading.IsOutOfRange)
            {
                lDoubleProductText = smiReading.sTextValueUndefined;
            }
            else if ((aBpReading.SystolicReading.RawValue > 0) && (aBpReading.HeartRateReading.RawValue > 0))
            {
                lDoubleProductText = GetDoubleProductText(aBpReading.SystolicReading.RawValue,
                                                          aBpReading.HeartRateReading.RawValue);
            }
            return lDoubleProductText;
        }

        public void ResetDoubleProductText(smiBpReading aBpReading)
        {
            if (FDisplayDoubleProduct != null)
            {
               FDisplayDoubleProduct.Text = GetDoubleProductTextFromBpReading(aBpReading);
            }
        }

        /// <summary>
        /// In mmHg the result is systolic times heart rate divided by 1000, rounded to one decimal:
        /// 120 and 75 give 9000 + 50 = 9050, / 100 = 90, shown as 9.0; 123 and 77 give 9521 / 100 =
        /// 95, shown as 9.5. In kPa the ConvertMmHgToKPaX10 result takes the systolic value's place
        /// in the same steps. Inputs of 0 or less give an empty string.
        /// </summary>
        internal String GetDoubleProductText(int aSystolic, int aHeartRate)
        {
            if ((aSystolic <= 0) || (aHeartRate <= 0))
                return String.Empty;
            int lDoubleProductIntX100;
            if (smiPressureSupport.IsPressureMmHg)
            {
                int lProductDoubleX100 = (aSystolic * aHeartRate) + 50; // so division rounds to normal, not to zero.
                lDoubleProductIntX100 = (lProductDoubleX100 / 100);
            }
            else
            {
                int lProductDoubleKPaX1000 = ((smiPressureSupport.ConvertMmHgToKPaX10(aSystolic) * aHeartRate) + 50);
                lDoubleProductIntX100 = lProductDoubleKPaX1000 / 100;
            }
            // The value in tenths is split into its whole part and last digit, e.g. 95 becomes 9
            // and 5, giving 9.5.
            return String.Format("{0}.{1}", (lDoubleProductIntX100 / 10), (lDoubleProductIntX100 % 10));
        }

        /// <summary>
        /// Clears the stored reading, systolic-only or not, and runs it back through
        /// SetBpWithoutRedraw so field text and brushes match the cleared state; nothing is drawn.
        /// </summary>
        public void ClearBpReading(bool aIsSysOnly)
        {
            FBpReading.Clear(aIsSysOnly);
            SetBpWithoutRedraw(FBpReading);
        }

        /// <summary>
        /// Stores the reading, then repaints all value fields from the stored copy.
        /// </summary>
        public void SetBp(smiBpReading aBp)
        {
            SetBpWithoutRedraw(aBp);
            RedrawBp();
        }

        public void SetFontSysDia(Font aFont)
        {
            FFontSysDiaNormal = new Font(aFont.Name, aFont.Size, aFont.Style);
        }
        /// <summary>
        /// Status area: at the extra-info left, 15 pixels narrower, from one pixel below the graph
        /// to one pixel above the extra-info bottom. E.g. extra-info (500, 80, 300, 400) and a
        /// graph bottom of 300 give (500, 301, 285, 178). The first Y and height, two corner radii
        /// above the bottom, are overwritten by the graph-based values.
        /// </summary>
        private void UpdateBoundsBpStatus()
        {
            // Nothing is computed while the extra-info area has no width.
            if(ExtraInfoBounds.Width == 0)
                return;

            FBoundsMaxBpStatusMessage.X = FExtraInfoBounds.Left;
            FBoundsMaxBpStatusMessage.Y = FExtraInfoBounds.Bottom - (2 * cCornerRadius);
            FBoundsMaxBpStatusMessage.Width = FExtraInfoBounds.Width - (cCornerRadius);
            FBoundsMaxBpStatusMessage.Height = (2 * cCornerRadius) - 1;

            FBoundsMaxBpStatusMessage.Y = FGraphBounds.Bottom + 1;
            FBoundsMaxBpStatusMessage.Height = FExtraInfoBounds.Bottom - FBoundsMaxBpStatusMessage.Y - 1;

        }
        /// <summary>
        /// A negative left turns every assertion off and marks the graph as unset for
        /// RefreshGraphBackground; otherwise the graph must lie strictly inside the offscreen
        /// bitmap.
        /// </summary>
        public void SetGraphExtents(int aLeft, int aTop, int aWidth, int aHeight)
        {
            smiDevelop.Assert(aLeft < 0 || aTop >= 0, "Graph top invalid");
            smiDevelop.Assert(aLeft < 0 || aWidth >= 0, "Graph width invalid");
            smiDevelop.Assert(aLeft < 0 || aHeight >= 0, "Graph height invalid");
            smiDevelop.Assert(aLeft < 0 || ((Program.FOffscreen.FBufferBitmap.Width > (aLeft + aWidth))
                                            && (Program.FOffscreen.FBufferBitmap.Height > (aTop + aHeight))),
                              "Graph not entirely on screen");
            FGraphLeft = aLeft;
            FGraphTop = aTop;
            FGraphWidth = aWidth;
            FGraphHeight = aHeight;
            FGraphBounds = new Rectangle(aLeft, aTop, aWidth, aHeight);
            FGraphTempBounds = new Rectangle(aLeft, aTop, aWidth, aHeight);
            // Without a heartbeat bitmap the indicator becomes a 30 by 30 square just left of the
            // graph's top left corner, e.g. left 100 and top 50 give (70, 50, 30, 30).
            if (FBitmapHeartBeat == null)
            {
                int lDiameter = 30;
                FKSoundBounds = new Rectangle(FGraphLeft - lDiameter,
                                              FGraphTop,
                                              lDiameter,
                                              lDiameter);
            }
            // The status area depends on the graph bottom, so it is recomputed here as well.
            UpdateBoundsBpStatus();
        }

        /// <summary>
        /// Copies the bitmap into a new bitmap of the same size and sizes the indicator to it, so
        /// later draws use this copy.
        /// </summary>
        public void SetHeartBeatGraphic(int aLeft, int aTop, Bitmap aBitmap)
        {
            FBitmapHeartBeat = new Bitmap(aBitmap.Width, aBitmap.Height);
            FKSoundBounds.X = aLeft;
            FKSoundBounds.Y = aTop;
            FKSoundBounds.Width = aBitmap.Width;
            FKSoundBounds.Height = aBitmap.Height;
            Graphics lGraphics = Graphics.FromImage(FBitmapHeartBeat);
            lGraphics.DrawImage(aBitmap, 0, 0);
            lGraphics.Dispose();
        }

        /// <summary>
        /// Moves the indicator only, keeping its size and any bitmap.
        /// </summary>
        public void SetHeartBeatGraphic(int aLeft, int aTop)
        {
            FKSoundBounds.X = aLeft;
            FKSoundBounds.Y = aTop;
        }

        public void SetBpModeGraphic(int aLeft, int aTop, Bitmap aBitmap)
        {
            Program.FOffscreen.SetMainBackground(aLeft, aTop, aBitmap);
        }

        /// <summary>
        /// Places the graph-mode top band image from the resources at the screen's top left through
        /// SetMainBackground.
        /// </summary>
        public void SetGraphModeTopBand()
        {
            Program.FOffscreen.SetMainBackground(0, 0, 
               (Bitmap)Resources.ResourceManager.GetObject("GraphModeTopBand"));
        }

        /// <summary>
        /// After construction or ResetCurrentHeartRate the first six values are dropped. Each later
        /// value restarts the timer and is stored; a negative one resets to the last reading's
        /// heart rate, and any other is shown with alarm checking.
        /// </summary>
        public void SetCurrentHeartRate(int aHeartRate)
        {
            if(FHeartRateInitializationCount > 0)
            {
                FHeartRateInitializationCount--;
                return;
            }
            FTimerCurrentHeartRateReset.Restart();
            CurrentHeartRate = aHeartRate;
            if(aHeartRate < 0)
            {
                ResetCurrentHeartRate();
                FTimerCurrentHeartRateReset.StopTiming(false);
                return;
            }
            SetDisplayedHeartRateReadingValue(CurrentHeartRate);
        }

        public smiBpReading BpReading
        {
            get { return FBpReading; }
        }
        public Rectangle HeartRateBounds
        {
            get { return FDisplayHeartRate.Bounds; }
        }


        /// <summary>
        /// True shows the heartbeat indicator as the bitmap or, without one, a rectangle in the
        /// systolic/diastolic brush; false erases its area.
        /// </summary>
        public void SetKSoundDetect(bool aIsDetected)
        {
            if (aIsDetected)
            {
                if (FBitmapHeartBeat == null)
                {
                    Program.FOffscreen.FBufferGraphics.FillRectangle(FBrushDisplaySysDiaNormal, FKSoundBounds);
                }
                else
                    Program.FOffscreen.FBufferGraphics.DrawImage(FBitmapHeartBeat, FKSoundBounds.Left, FKSoundBounds.Top);
            }
            else
            {
                Program.FOffscreen.RefreshBackground(FKSoundBounds);
            }
        }


        /// <summary>
        /// Shows a running interval timer's elapsed time as total minutes and seconds, e.g.
        /// TicksFromStart of 3725000 gives 3725 seconds, shown as 62:05; any other timer state
        /// shows --:--.
        /// </summary>
        public void UpdateStatModeInfo(smiTickCountTimer aIntervalTimer)
        {
            String time;
            if (TickCountTimerStatus.Timing == aIntervalTimer.TimerStatus)
            {
                uint lTotalSeconds = aIntervalTimer.TicksFromStart()/1000;

                int seconds = (int) lTotalSeconds%60;
                int minutes = (int) lTotalSeconds/60;
                int hours = (int) lTotalSeconds/3600;

                time = string.Format("{1:00}:{2:00}", hours, minutes, seconds);
            }
            else
            {
                time = "--:--";
            }

            // Draws the string directly into the field's bounds with its font and brush after
            // clearing them, rather than through DrawLabel.
            Program.FOffscreen.RefreshBackground(FDisplayUpCounter);
            Program.FOffscreen.FBufferGraphics.DrawString(time, FDisplayUpCounter.Font, FDisplayUpCounter.Brush, FDisplayUpCounter.Bounds);
        }

        /// <summary>
        /// While a study is in progress, shows the reading duration as total minutes and seconds,
        /// e.g. 1 h 2 min 5 s shows as 62:05; once it exceeds FMaxReadingDuration the study is
        /// marked stopped and the reading ended. Otherwise shows --:--.
        /// </summary>
        public void UpdateIntervalInfo(tmdStudyInfo aStudyInfo)
        {
            TimeSpan lStudyDuration = aStudyInfo.StudyDuration;
            TimeSpan lReadingDuration = aStudyInfo.ReadingDuration;
            String lInfoText;
            if (aStudyInfo.IsStudyInProgress)
            {
                lInfoText = String.Format("{5:00}:{7:00}", (int)lStudyDuration.TotalHours, ((int)lStudyDuration.TotalHours * 60) + lStudyDuration.Minutes, lStudyDuration.Minutes, lStudyDuration.Seconds,
                                                       (int)lReadingDuration.TotalHours, ((int)lReadingDuration.TotalHours * 60) + lReadingDuration.Minutes, lReadingDuration.Minutes, lReadingDuration.Seconds);
                // CompareTo returns 1 only when the reading duration is longer than the limit, so
                // exactly 1:39:59 still continues.
                if (1 == lReadingDuration.CompareTo(FMaxReadingDuration))
                {
                    aStudyInfo.IsStudyInProgress = false;
                    aStudyInfo.EndReading(false);
                }
            }
            else
            {
                lInfoText = "--:--";
            }
            Program.FOffscreen.RefreshBackground(FDisplayUpCounter);
            Program.FOffscreen.FBufferGraphics.DrawString(lInfoText, FDisplayUpCounter.Font, FDisplayUpCounter.Brush, FDisplayUpCounter.Bounds);
        }
        /// <summary>
        /// Same display and limit as UpdateIntervalInfo, but timed from PostReadingDuration, and
        /// shows --:-- while a measurement is running or when the last reading is not valid.
        /// </summary>
        public void UpdateExternalManualInfo(tmdStudyInfo aStudyInfo, bool aIsBpInProgress)
        {
            TimeSpan lStudyDuration = aStudyInfo.StudyDuration;            
            TimeSpan lReadingDuration = aStudyInfo.PostReadingDuration;
            String lInfoText;
            if(aIsBpInProgress || (!aStudyInfo.IsLastReadingValid))
            {
                lInfoText = "--:--";
            }
            else
            {
                lInfoText = String.Format("{5:00}:{7:00}", (int)lStudyDuration.TotalHours, ((int)lStudyDuration.TotalHours * 60) + lStudyDuration.Minutes, lStudyDuration.Minutes, lStudyDuration.Seconds,
                                                           (int)lReadingDuration.TotalHours, ((int)lReadingDuration.TotalHours * 60) + lReadingDuration.Minutes, lReadingDuration.Minutes, lReadingDuration.Seconds);
                if(1 == lReadingDuration.CompareTo(FMaxReadingDuration))
                {
                    aStudyInfo.IsStudyInProgress = false;
                    aStudyInfo.EndReading(false);
                }
            }
            Program.FOffscreen.RefreshBackground(FDisplayUpCounter);
            Program.FOffscreen.FBufferGraphics.DrawString(lInfoText, FDisplayUpCounter.Font, FDisplayUpCounter.Brush, FDisplayUpCounter.Bounds);
        }

        public Rectangle BpBounds
        {
            get { return FBpBounds; }
        }
        public int CurrentHeartRate
        {
            get { return FCurrentHeartRate.Value; }
            set { FCurrentHeartRate.Value = value; }
        }

        /// <summary>
        /// Skips when there is no main form or BP control, and while the graph BP display is not
        /// waiting for a result; otherwise erases and redraws the value from FCuffPressure.
        /// </summary>
        public void RedrawCuffPressure()
        {
            if (Program.FMainForm == null || Program.FMainForm.BpControl == null)
                return;
            // Redraw results of measurement but don't change the bp status
            if (Program.FMainForm.IsGraphMainBpDisplay && !Program.FMainForm.IsWaitingForBpResult)
                return;
            Program.FOffscreen.RefreshBackground(FDisplayCuffPressure);
            FDisplayCuffPressure.Text = smiPressureSupport.PressureValueToString(FCuffPressure);
            tmdDrawingSupport.DrawLabel(FDisplayCuffPressure);
        }

        public int CuffPressure
        {
            set
            {
                if (FCuffPressure != value)
                {
                    FCuffPressure = value;
                    RedrawCuffPressure();
                }
            }
            get { return FCuffPressure; }
        }

        /// <summary>
        /// Sets -1 without drawing, so the next CuffPressure value other than -1 counts as a change
        /// and is drawn.
        /// </summary>
        public void ResetCuffPressure()
        {
            FCuffPressure = -1;
        }

        public Rectangle GraphBounds
        {
            get { return FGraphBounds; }
        }

        public int GraphHeight
        {
            get { return FGraphHeight; }
        }

        public int GraphLeft
        {
            get { return FGraphLeft; }
        }

        public int GraphTop
        {
            get { return FGraphTop; }
        }

        public int GraphWidth
        {
            get { return FGraphWidth; }
        }

        public smiTickCountTimer TimerCurrentHeartRateReset
        {
            get { return FTimerCurrentHeartRateReset; }
        }

        /// <summary>
        /// Restores the six-value delay, marks the live rate undefined, shows the last reading's
        /// heart rate with alarm checking and stops the timer.
        /// </summary>
        public void ResetCurrentHeartRate()
        {
            FHeartRateInitializationCount = cCountHeartRateDisplayDelay;
            FCurrentHeartRate.Value = smiReading.cValueUndefined;
            SetDisplayedHeartRateReadingValue(FBpReading.HeartRateReading.Value);
            FTimerCurrentHeartRateReset.StopTiming(false);
        }

        /// <summary>
        /// Setting passes the new object's raw value through alarm checking and redraw, instead of
        /// keeping the object itself.
        /// </summary>
        public smiReadingValue DisplayedHeartRateReading
        {
            set
            {
                if (FDisplayedHeartRateReading != value)
                    SetDisplayedHeartRateReadingValue(value.RawValue);
            }
            get { return FDisplayedHeartRateReading; }
        }

        public bool IsStatMode
        {
            set { FIsStatMode = value; }
            get { return FIsStatMode; }
        }

        public Rectangle KSoundBounds
        {
            get { return FKSoundBounds; }
        }

        /// <summary>
        /// Redraws only on change; SetSpO2Connection relies on this to repaint the value after
        /// switching brushes.
        /// </summary>
        public int SpO2
        {
            set
            {
                if (FSpO2 != value)
                {
                    FSpO2 = value;
                    Program.FOffscreen.RefreshBackground(FDisplaySpO2);
                    tmdDrawingSupport.DrawIntegerText(FSpO2, FDisplaySpO2);
                }
            }
            get { return FSpO2; }
        }

        public Rectangle SpO2Bounds
        {
            get { return FDisplaySpO2.Bounds; }
        }

        public Bitmap StatModeIndicator
        {
            set { FStatModeIndicator = value; }
            get { return FStatModeIndicator; }
        }


        public Rectangle StudyInfoBounds
        {
            get { return FDisplayUpCounter.Bounds; }
        }

        public Rectangle DisplayPressureBounds
        {
            get { return FDisplayCuffPressure.Bounds; }
        }

        public Rectangle AlarmSymbolBounds
        {
            get { return FAlarmSymbolBounds; }
        }

        public Rectangle SilenceSymbolBounds
        {
            get { return FSilenceSymbolBounds; }
        }


        /// <summary>
        /// Restores the whole screen background and, once the systolic label has been set up,
        /// repaints every label.
        /// </summary>
        public void RefreshBackground()
        {
            Program.FOffscreen.RefreshBackground();
            //
            //the "extinfo" stuff is being handled in DrawLabels
            if (FLabelSystolic != null)
                DrawLabels();
        }

        #region Buttons
        public Rectangle AllButtonBounds
        {
            get { return FAllButtonBounds; }
        }

        /// <summary>
        /// Bit i of the mask lights FButtonBounds[i] in yellow for bits 0 to 5, e.g. 0x05 lights
        /// the strips at y 160 and y 320. The whole strip is cleared first so released buttons
        /// disappear.
        /// </summary>
        public void ShowButtons(byte gButtons)
        {
            Program.FOffscreen.RefreshBackground(FAllButtonBounds);
            for (int i = 0; i < cButtonCount; i++)
            {
                if ((gButtons & (1 << i)) != 0)
                {
                    Program.FOffscreen.FBufferGraphics.FillRectangle(FButtonPressBrush, FButtonBounds[i]);
                }
            }
        }
        #endregion


        /// <summary>
        /// Draws the SpO2 value again without clearing and without the change check of the SpO2
        /// setter.
        /// </summary>
        internal void RedisplaySpO2()
        {
            tmdDrawingSupport.DrawIntegerText(FSpO2, FDisplaySpO2);
        }

        /// <summary>
        /// Erases systolic and MAP every time; diastolic, heart rate and double product only when
        /// asked.
        /// </summary>
        internal void RefreshBackgroundBpValues(bool aWantIncludeDiastolic, bool aWantIncludeHeartRate, bool aWantIncludePrp)
        {
            Program.FOffscreen.RefreshBackground(FDisplaySystolic);
            if (aWantIncludeDiastolic)
                Program.FOffscreen.RefreshBackground(FDisplayDiastolic);
            Program.FOffscreen.RefreshBackground(FDisplayMap);
            if (aWantIncludeHeartRate)
                Program.FOffscreen.RefreshBackground(FDisplayHeartRate);
            if (aWantIncludePrp)
                Program.FOffscreen.RefreshBackground(FDisplayDoubleProduct);
        }

        /// <summary>
        /// Leaves heart rate and double product on screen.
        /// </summary>
        public void HideSysDiaMap(bool aWantIncludeDiastolic)
        {
            RefreshBackgroundBpValues(aWantIncludeDiastolic, false, false);
        }

        /// <summary>
        /// Erases around the element, then draws it at the new font size. The cleared area starts
        /// at the measured text size; when the old bounds are larger, Inflate grows it by the
        /// difference on every side, e.g. old 200 by 80 and text 150 by 60 give an area 250 by 100
        /// moved 50 left and 20 up. Negative differences become 0.
        /// </summary>
        private void RedrawDisplayElement(smiDrawTextObject aTextObject, float aNewFontSize)
        {
            //
            // measure and enlarge the boundary rectangle in order for the Invalidate
            // to clear and redraw any text longer than what was existing on the screen.
            // Allocate a larger area of the screen to allow for variable length strings.
            // Also don't allow the boundary to move to left or up.
            SizeF lSizeSystolicText = Program.FOffscreen.FBufferGraphics.MeasureString(aTextObject.Text, aTextObject.Font);
            Rectangle lNewSysBounds = new Rectangle(aTextObject.FBounds.Left, aTextObject.FBounds.Top,
                Convert.ToInt32(lSizeSystolicText.Width), Convert.ToInt32(lSizeSystolicText.Height));
            int lWidthDifference = aTextObject.FBounds.Width - lNewSysBounds.Width;
            if (0 > lWidthDifference)            // keep left edge where it was
            {
                lWidthDifference = 0;
            }
            int lHeightDifference = aTextObject.FBounds.Height - lNewSysBounds.Height;
            if (0 > lHeightDifference)
            {
                lHeightDifference = 0;
            }
            lNewSysBounds.Inflate(lWidthDifference, lHeightDifference);
            Program.FOffscreen.RefreshBackground(lNewSysBounds);
            tmdDrawingSupport.DrawLabel(aTextObject, aNewFontSize);
        }

        /// <summary>
        /// Redraws the value, then its label, which the enlarged cleared area can cover.
        /// </summary>
        private void RedrawSystolic(float aNewFontSize)
        {
            RedrawDisplayElement(FDisplaySystolic, aNewFontSize);
            tmdDrawingSupport.DrawLabel(FLabelSystolic);
        }

        /// <summary>
        /// Also redraws the cuff pressure units label along with the diastolic label.
        /// </summary>
        private void RedrawDiastolic(float aNewFontSize)
        {
            RedrawDisplayElement(FDisplayDiastolic, aNewFontSize);
            tmdDrawingSupport.DrawLabel(FLabelDiastolic);
            tmdDrawingSupport.DrawLabel(FLabelCuffPressure);
        }

        /// <summary>
        /// Draws systolic, then diastolic, and uses the sizes DrawLabel returns to give both the
        /// same size: when both exceed 1 the larger one is redrawn at the smaller, e.g. 44 and 40
        /// redraw systolic at 40; when only one exceeds 1 the other is redrawn at it. MAP is drawn
        /// last.
        /// </summary>
        public void ShowSystolicDiastolicAndMapValues()
        {
            float lNewSystolicSize = tmdDrawingSupport.DrawLabel(FDisplaySystolic);
            // With no diastolic text, or while the graph BP display waits for a result, only
            // systolic is drawn and MAP is not redrawn.
            if (String.IsNullOrEmpty(FDisplayDiastolic.Text))
                return;
            //Avoid font resizing during measurement in progress
            if(Program.FMainForm != null && Program.FMainForm.IsGraphMainBpDisplay && Program.FMainForm.IsWaitingForBpResult)
                return;
            float lNewDiastolicSize = tmdDrawingSupport.DrawLabel(FDisplayDiastolic);
            if ((lNewSystolicSize > 1) && (lNewDiastolicSize > 1))
            {
                if (lNewSystolicSize > lNewDiastolicSize)
                {
                    RedrawSystolic(lNewDiastolicSize);
                    // Diastolic is drawn again after the systolic area has been cleared and
                    // redrawn.
                    tmdDrawingSupport.DrawLabel(FDisplayDiastolic);
                }
                else if (lNewSystolicSize < lNewDiastolicSize)
                {
                    RedrawDiastolic(lNewSystolicSize);
                }
            }
            else if (lNewSystolicSize > 1)
            {
                RedrawDiastolic(lNewSystolicSize);
            }
            else if (lNewDiastolicSize > 1)
            {
                RedrawSystolic(lNewDiastolicSize);
                tmdDrawingSupport.DrawLabel(FDisplayDiastolic);
            }
            Program.FOffscreen.RefreshBackground(FDisplayMap);
            tmdDrawingSupport.DrawLabel(FDisplayMap);
        }

        /// <summary>
        /// Draws the values again without clearing; heart rate and double product use their current
        /// brushes, and the heartbeat indicator is shown.
        /// </summary>
        public void RedisplayBp()
        {
            ShowSystolicDiastolicAndMapValues();
            tmdDrawingSupport.DrawLabel(FDisplayHeartRate);
            tmdDrawingSupport.DrawLabel(FDisplayDoubleProduct);
            SetKSoundDetect(true);
        }

        /// <summary>
        /// Full repaint of the stored reading: clears all value areas, draws systolic, diastolic
        /// and MAP, resets the heart-rate text from the reading and uses the alarm brush when it is
        /// out of range or alarmed, then draws the double product, error text if Unsure is
        /// non-zero, and the heartbeat indicator.
        /// </summary>
        public void RedrawBp()
        {
            RefreshBackgroundBpValues(true, true, true);
            ShowSystolicDiastolicAndMapValues();
            FDisplayHeartRate.Text = FBpReading.HeartRateReading.ToString();
            if (FBpReading.HeartRateReading.IsOutOfRange || FBpReading.HeartRateReading.IsAlarmed)
                tmdDrawingSupport.DrawLabel(FDisplayHeartRate, FBpAlarmBrush);
            else
                tmdDrawingSupport.DrawLabel(FDisplayHeartRate);
            tmdDrawingSupport.DrawLabel(FDisplayDoubleProduct);
            if (FBpReading.Unsure != 0)
            {
                DrawUnsureText(true, FBpReading);
            }
            SetKSoundDetect(true);
        }

        /// <summary>
        /// Colors the diastolic and MAP fields for systolic-only or full readings. In graph
        /// display, systolic-only uses Blue40 for diastolic and the grayed MAP brushes; on the main
        /// display all four share one Blue80 brush. For full readings diastolic follows the
        /// systolic label brush. Each systolic-only call creates a new SolidBrush.
        /// </summary>
        internal void SetIsSysOnly(bool aIsSysOnly, bool aIsGraphDisplay)
        {
            if (aIsGraphDisplay)
            {
                if (aIsSysOnly)
                {
                    FLabelDiastolic.Brush = new SolidBrush(tmdColors.Blue40);
                    FDisplayDiastolic.Brush = FLabelDiastolic.Brush;
                    FLabelMap.Brush = FBrushLabelMapSpO2Grayed;
                    FDisplayMap.Brush = FBrushDisplayMapSpO2Grayed;
                }
                else
                {
                    FLabelDiastolic.Brush = FLabelSystolic.Brush;
                    FDisplayDiastolic.Brush = FBrushDisplaySysDiaNormal;
                    FLabelMap.Brush = FBrushLabelMapSpO2Normal;
                    FDisplayMap.Brush = FBrushDisplayMapSpO2Normal;
                }
            }
            else
            {
                if (aIsSysOnly)
                {
                    FLabelDiastolic.Brush = new SolidBrush(tmdColors.Blue80);
                    FDisplayDiastolic.Brush = FLabelDiastolic.Brush;
                    FLabelMap.Brush = FLabelDiastolic.Brush;
                    FDisplayMap.Brush = FLabelDiastolic.Brush;
                }
                else
                {
                    FLabelDiastolic.Brush = FLabelSystolic.Brush;
                    FDisplayDiastolic.Brush = FBrushDisplaySysDiaNormal;
                    FLabelMap.Brush = FLabelDiastolic.Brush;
                    FDisplayMap.Brush = FDisplayDiastolic.Brush;
                }
            }
        }

        /// <summary>
        /// Expand the two rects to include the outer bounding rectangle of the two rects.
        /// Return the new rectangles in the two parameters.
        /// </summary>
        /// <param name="aRect1"></param>
        /// <param name="aRect2"></param>
        private void InflateToLargerRect(ref Rectangle aRect1, ref Rectangle aRect2)
        {
            // E.g. (0, 0, 10, 10) and (5, 5, 10, 10) both become (0, 0, 15, 15).
            int lXLeft = aRect1.X;
            if (lXLeft > aRect2.X)
            {
                lXLeft = aRect2.X;
            }
            int lYTop = aRect1.Y;
            if (lYTop > aRect2.Y)
            {
                lYTop = aRect2.Y;
            }
            int lXRight = aRect1.Left + aRect1.Width;
            if (lXRight < (aRect2.Left + aRect2.Width))
            {
                lXRight = aRect2.Left + aRect2.Width;
            }
            int lYBottom = aRect1.Top + aRect1.Height;
            if (lYBottom < (aRect2.Top + aRect2.Height))
            {
                lYBottom = aRect2.Top + aRect2.Height;
            }
            //
            // Now set the returned rectangle sizes to the outside bounding rectangle.
            aRect1 = new Rectangle(lXLeft, lYTop, lXRight - lXLeft, lYBottom - lYTop);
            aRect2 = new Rectangle(lXLeft, lYTop, lXRight - lXLeft, lYBottom - lYTop);
        }

        /// <summary>
        /// Draws the two-line mode text centered in the extra-info area, orange on Slate100 or
        /// inverted as Slate text on an orange box, then passes the box to
        /// SetMainBackgroundFromBuffer.
        /// </summary>
        internal void DrawOscModeText(bool aWantInvert)
        {
            // The center point sits 5 pixels below the extra-info middle; the large text ends
            // above it and the small text starts at it.
            int lYOscCenter = FExtraInfoBounds.Top + (FExtraInfoBounds.Height / 2) + 5;
            int lXOscCenter = FExtraInfoBounds.Left + (FExtraInfoBounds.Width / 2);
            float lLargeSize = 28;
            float lSmallSize = 18;
            if (null == FOscModeLargeFont)
                FOscModeLargeFont = new Font(Program.cFontNameOscModeText, lLargeSize, FontStyle.Bold);
            if (null == FOscModeSmallFont)
                FOscModeSmallFont = new Font(Program.cFontNameOscModeText, lSmallSize, FontStyle.Bold);
            SizeF lSizeLargeText =
                Program.FOffscreen.FBufferGraphics.MeasureString(FOscModeLargeText, FOscModeLargeFont);
            SizeF lSizeSmallText =
                Program.FOffscreen.FBufferGraphics.MeasureString(FOscModeSmallText, FOscModeSmallFont);
            int lRectWidth;
            //
            //The background area boundaries rectangle is calculated only once.
            if (FOscTextRect.Left < 0)
            {
                // expand screen area for inverting bounds if Pressure text is larger
                lRectWidth = (int) lSizeLargeText.Width;
                if (lSizeLargeText.Width < lSizeSmallText.Width)
                {
                    lRectWidth = (int) lSizeSmallText.Width;
                }
                // Fonts shrink only when the wider of the two texts exceeds the area width less
                // 20; both sizes are scaled by CalcNewSize from that width and the texts are
                // measured again.
                float lMaxWidth = FExtraInfoBounds.Width - 20;

                if (lRectWidth > lMaxWidth)
                {
                    lLargeSize = tmdDrawingSupport.CalcNewSize(lLargeSize, lRectWidth, lMaxWidth);
                    lSmallSize = tmdDrawingSupport.CalcNewSize(lSmallSize, lRectWidth, lMaxWidth);
                    FOscModeLargeFont = new Font(Program.cFontNameOscModeText, lLargeSize, FontStyle.Bold);
                    FOscModeSmallFont = new Font(Program.cFontNameOscModeText, lSmallSize, FontStyle.Bold);
                    lSizeLargeText =
                        Program.FOffscreen.FBufferGraphics.MeasureString(FOscModeLargeText, FOscModeLargeFont);
                    lSizeSmallText =
                        Program.FOffscreen.FBufferGraphics.MeasureString(FOscModeSmallText, FOscModeSmallFont);
                    lRectWidth = (int) lSizeLargeText.Width;
                    if (lSizeLargeText.Width < lSizeSmallText.Width)
                    {
                        lRectWidth = (int) lSizeSmallText.Width;
                    }
                }
                // The box is as wide as the wider text and centered; it starts one large-font size
                // above the center and is as tall as both font sizes. E.g. left 500, width 300,
                // text width 250 and center y 205 give (525, 177, 250, 46), and after Inflate(10,
                // 10) (515, 167, 270, 66).
                FOscTextRect = new Rectangle((FExtraInfoBounds.Left + ((FExtraInfoBounds.Width - lRectWidth)/2)),
                                             (lYOscCenter - (int) FOscModeLargeFont.Size),
                                             lRectWidth, (int) (FOscModeLargeFont.Size + FOscModeSmallFont.Size));

                FOscTextRect.Inflate(10, 10);
                // When the error-text box exists, both boxes become their common bounding box, so
                // drawing and ClearOscModeText cover the same area.
                if (FUnsureTextRect.Left >= 0)
                {
                    InflateToLargerRect(ref FOscTextRect, ref FUnsureTextRect);
                }
            }
            // Only Left and Top of these two rectangles are used, as the text draw positions.
            Rectangle lRectOscLarge = new Rectangle((int) (lXOscCenter - (lSizeLargeText.Width/2)),
                                                    (int) (lYOscCenter - FOscModeLargeFont.Size - 4),
                                                    FExtraInfoBounds.Width, lYOscCenter);
            Rectangle lRectOscSmall = new Rectangle((int) (lXOscCenter - (lSizeSmallText.Width/2)),
                                                    lYOscCenter,
                                                    FExtraInfoBounds.Width, (int) (lYOscCenter + 18));
            Brush lOscBrush = null;
            if (aWantInvert)
            {
                lOscBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Orange80);
                Program.FOffscreen.FBufferGraphics.FillRectangle(lOscBrush, FOscTextRect);
                tmdDrawingSupport.ReleaseBrush(ref lOscBrush);
                lOscBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Slate100);
                Program.FOffscreen.FBufferGraphics.DrawString(FOscModeLargeText, FOscModeLargeFont, lOscBrush,
                                                              lRectOscLarge.Left,
                                                              lRectOscLarge.Top);
                tmdDrawingSupport.ReleaseBrush(ref lOscBrush);
                lOscBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Slate80);
                Program.FOffscreen.FBufferGraphics.DrawString(FOscModeSmallText, FOscModeSmallFont, lOscBrush,
                                                              lRectOscSmall.Left,
                                                              lRectOscSmall.Top);
                tmdDrawingSupport.ReleaseBrush(ref lOscBrush);
            }
            else
            {
                lOscBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Slate100);
                Program.FOffscreen.FBufferGraphics.FillRectangle(lOscBrush, FOscTextRect);
                tmdDrawingSupport.ReleaseBrush(ref lOscBrush);
                lOscBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Orange80);
                Program.FOffscreen.FBufferGraphics.DrawString(FOscModeLargeText, FOscModeLargeFont, lOscBrush,
                                                              lRectOscLarge.Left,
                                                              lRectOscLarge.Top);
                Program.FOffscreen.FBufferGraphics.DrawString(FOscModeSmallText, FOscModeSmallFont, lOscBrush,
                                                              lRectOscSmall.Left,
                                                              lRectOscSmall.Top);
                tmdDrawingSupport.ReleaseBrush(ref lOscBrush);
            }
            Program.FOffscreen.SetMainBackgroundFromBuffer(FOscTextRect);
        }

        /// <summary>
        /// Fills the mode-text box, or else the error-text box, with the color of the pixel just
        /// above its horizontal middle so it blends with the surrounding background. The rectangles
        /// keep their values, so later draws reuse them.
        /// </summary>
        internal void ClearOscModeText()
        {
            if (FOscTextRect.Left >= 0)
            {
                Color lPixelColor =
                    Program.FOffscreen.FBufferBitmap.GetPixel(FOscTextRect.Left + (FOscTextRect.Width/2),
                                                              FOscTextRect.Top - 1);
                Color lBackColor = Color.FromArgb(lPixelColor.ToArgb());
                Brush lBackBrush = tmdDrawingSupport.GetBrushFromColor(lBackColor);
                Program.FOffscreen.FBufferGraphics.FillRectangle(lBackBrush, FOscTextRect);
                tmdDrawingSupport.ReleaseBrush(ref lBackBrush);
                Program.FOffscreen.SetMainBackgroundFromBuffer(FOscTextRect);
            }
            else if (FUnsureTextRect.Left >= 0)
            {
                Color lPixelColor =
                    Program.FOffscreen.FBufferBitmap.GetPixel(FUnsureTextRect.Left + (FUnsureTextRect.Width/2),
                                                              FUnsureTextRect.Top - 1);
                Color lBackColor = Color.FromArgb(lPixelColor.ToArgb());
                Brush lBackBrush = tmdDrawingSupport.GetBrushFromColor(lBackColor);
                Program.FOffscreen.FBufferGraphics.FillRectangle(lBackBrush, FUnsureTextRect);
                tmdDrawingSupport.ReleaseBrush(ref lBackBrush);
                Program.FOffscreen.SetMainBackgroundFromBuffer(FUnsureTextRect);
            }
        }

        /// <summary>
        /// Splits at the space nearest the middle. "Cuff leak detected" (18 characters, middle 9)
        /// has spaces at 4 and 9; 9 is nearer, giving "Cuff leak" and "detected". If no space lies
        /// at or after the middle, or there is none, the whole text becomes the upper part and the
        /// lower part is empty.
        /// </summary>
        internal void SplitStringInHalf(String aText, out String aUpperText, out String aLowerText)
        {
            int lTextLength = aText.Length;
            int lLastSpace = 0;
            int lNextSpace;
            int lMiddle = lTextLength/2;

            lNextSpace = aText.IndexOf(' ');
            while (lNextSpace < lMiddle)
            {
                if (lNextSpace == -1)
                {
                    aUpperText = aText;
                    aLowerText = String.Empty;
                    return;
                }
                lLastSpace = lNextSpace;
                lNextSpace = aText.IndexOf(' ', lNextSpace + 1);
            }
            // The later space wins only when it is strictly closer to the middle; a tie keeps the
            // earlier one.
            if ((lNextSpace - lMiddle) < (lMiddle - lLastSpace))
            {
                lLastSpace = lNextSpace;
            }
            aUpperText = aText.Substring(0, lLastSpace);
            aLowerText = aText.Substring(lLastSpace + 1);
        }

        /// <summary>
        /// Draws a reading's error text in two lines centered in the extra-info area, with one font
        /// shrunk to fit the width less 30; colors follow DrawOscModeText. Returns without drawing
        /// for a null reading or when there is no main form.
        /// </summary>
        internal void DrawUnsureText(bool aWantInvert, smiBpReading gBpReading)
        {
            String lFirstHalf, lSecondHalf, lCompleteString;
            int lYOscCenter = FExtraInfoBounds.Top + (FExtraInfoBounds.Height / 2) + 5;
            int lXOscCenter = FExtraInfoBounds.Left + (FExtraInfoBounds.Width / 2);
            float lLargeSize = 28;
            if (gBpReading == null)
                return;
            if (null == FUnsureTextFont)
                FUnsureTextFont = new Font(Program.cFontNameOscModeText, lLargeSize, FontStyle.Bold);

            if (Program.FMainForm == null)
                return;
            lCompleteString = Program.FMainForm.GetBpErrorCodeText(gBpReading.Unsure,gBpReading.IsDka);
            SplitStringInHalf(lCompleteString, out lFirstHalf, out lSecondHalf);
            SizeF lSizeFirstPart =
                Program.FOffscreen.FBufferGraphics.MeasureString(lFirstHalf, FUnsureTextFont);
            SizeF lSizeSecondPart =
                Program.FOffscreen.FBufferGraphics.MeasureString(lSecondHalf, FUnsureTextFont);
            int lRectWidth;

            //
            //The background area boundaries rectangle is calculated only once.
            if (FUnsureTextRect.Left < 0)
            {
                // expand screen area for inverting  if Pressure text is larger
                lRectWidth = (int)lSizeFirstPart.Width;
                if (lSizeFirstPart.Width < lSizeSecondPart.Width)
                {
                    lRectWidth = (int)lSizeSecondPart.Width;
                }
                float lMaxWidth = FExtraInfoBounds.Width - 30;

                if (lRectWidth > lMaxWidth)
                {
                    lLargeSize = tmdDrawingSupport.CalcNewSize(lLargeSize, lRectWidth, lMaxWidth);
                    FUnsureTextFont = new Font(Program.cFontNameOscModeText, lLargeSize, FontStyle.Bold);
                    lSizeFirstPart =
                        Program.FOffscreen.FBufferGraphics.MeasureString(lFirstHalf, FUnsureTextFont);
                    lSizeSecondPart =
                        Program.FOffscreen.FBufferGraphics.MeasureString(lSecondHalf, FUnsureTextFont);
                    lRectWidth = (int)lSizeFirstPart.Width;
                    if (lSizeFirstPart.Width < lSizeSecondPart.Width)
                    {
                        lRectWidth = (int)lSizeSecondPart.Width;
                    }
                }
                // The box is as wide as the wider line and two font sizes tall, starting one font
                // size above the center, then grown by 10 on every side and merged with the
                // mode-text box if one exists.
                FUnsureTextRect = new Rectangle((FExtraInfoBounds.Left + ((FExtraInfoBounds.Width - lRectWidth) / 2)),
                                             (lYOscCenter - (int)FUnsureTextFont.Size),
                                             lRectWidth, (int)(FUnsureTextFont.Size * 2));

                FUnsureTextRect.Inflate(10, 10);
                if (FOscTextRect.Left >= 0)
                {
                    InflateToLargerRect(ref FOscTextRect, ref FUnsureTextRect);
                }
            }
            Rectangle lUnsureFirstPart = new Rectangle((int)(lXOscCenter - (lSizeFirstPart.Width / 2)),
                                                 (int)(lYOscCenter - FUnsureTextFont.Size - 4),
                                                 FExtraInfoBounds.Width, lYOscCenter);
            Rectangle lUnsureSecondPart = new Rectangle((int)(lXOscCenter - (lSizeSecondPart.Width / 2)),
                                                  lYOscCenter,
                                                  FExtraInfoBounds.Width, (int)(lYOscCenter + 18));
            Brush lUnsureBrush = null;
            if (aWantInvert)
            {
                lUnsureBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Orange80);
                Program.FOffscreen.FBufferGraphics.FillRectangle(lUnsureBrush, FUnsureTextRect);
                tmdDrawingSupport.ReleaseBrush(ref lUnsureBrush);
                lUnsureBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Slate100);
                Program.FOffscreen.FBufferGraphics.DrawString(lFirstHalf, FUnsureTextFont, lUnsureBrush,
                                                              lUnsureFirstPart.Left,
                                                              lUnsureFirstPart.Top);
                Program.FOffscreen.FBufferGraphics.DrawString(lSecondHalf, FUnsureTextFont, lUnsureBrush,
                                                              lUnsureSecondPart.Left,
                                                              lUnsureSecondPart.Top);
                tmdDrawingSupport.ReleaseBrush(ref lUnsureBrush);
            }
            else
            {
                lUnsureBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Slate100);
                Program.FOffscreen.FBufferGraphics.FillRectangle(lUnsureBrush, FUnsureTextRect);
                tmdDrawingSupport.ReleaseBrush(ref lUnsureBrush);
                lUnsureBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Orange80);
                Program.FOffscreen.FBufferGraphics.DrawString(lFirstHalf, FUnsureTextFont, lUnsureBrush,
                                                              lUnsureFirstPart.Left,
                                                              lUnsureFirstPart.Top);
                Program.FOffscreen.FBufferGraphics.DrawString(lSecondHalf, FUnsureTextFont, lUnsureBrush,
                                                              lUnsureSecondPart.Left,
                                                              lUnsureSecondPart.Top);
                tmdDrawingSupport.ReleaseBrush(ref lUnsureBrush);
            }
            Program.FOffscreen.SetMainBackgroundFromBuffer(FUnsureTextRect);
        }
        /// <summary>
        /// Snaps the axis to a span of 120, 240 or 300 with steps of 10, 20 or 25, centered on the
        /// middle rounded to a step. E.g. 70 to 150 (span 80) gives 50 to 170 with step 10; 50 to
        /// 250 (span 200) has middle 150, rounded to 160, giving 40 to 280 with step 20.
        /// </summary>
        private int GetGraphStepSize(ref int aMinimum, ref int aMaximum)
        {
            int lRange = aMaximum - aMinimum;
            int lMiddle = (aMinimum + aMaximum) / 2;
            int lIncrement = 10;
            if (lRange > 120)
            {
                if (lRange > 240)
                {
                    lRange = 300;
                    lIncrement = 25;
                }
                else
                {
                    lRange = 240;
                    lIncrement = 20;
                }
            }
            else
            {
                lRange = 120;
            }
            lMiddle = (lMiddle + (lIncrement / 2)) / lIncrement * lIncrement;
            aMinimum = lMiddle - lRange / 2;
            aMaximum = aMinimum + lRange;
            return lIncrement;
        }

        /// <summary>
        /// Linear map from pressure to y with integer division; the y span is negative, so higher
        /// pressure gives smaller y. With 60 to 180 mapped to 280 to 88, pressure 120 gives 280 +
        /// (-192 * 60) / 120 = 184. Pressures outside the range land outside the graph.
        /// </summary>
        public int GetBpGraphYFromPressure(int aPressure)
        {
            int lYDistance = FBpGraphMaxY - FBpGraphMinY;
            int lPressureDistance = FBpGraphMaxPressure - FBpGraphMinPressure;
            int lPressurePos = aPressure - FBpGraphMinPressure;
            int lOffsetDistance = (lYDistance * lPressurePos) / lPressureDistance;
            return (FBpGraphMinY + lOffsetDistance);
        }

        /// <summary>
        /// Sets the scale that DrawBpGraphBackground and GetBpGraphYFromPressure use, so it has to
        /// run before them.
        /// </summary>
        public void InitBpGraph(int aMinimum, int aMaximum)
        {
            FBpGraphPressureStepSize = GetGraphStepSize(ref aMinimum, ref aMaximum);
            FBpGraphMinPressure = aMinimum;
            FBpGraphMaxPressure = aMaximum;
        }

        public void SetBpGraphLabel(System.Windows.Forms.Label aLabel)
        {
            FBpGraphLabel = tmdDrawingSupport.MakeNewDrawTextObject(aLabel);
        }

        /// <summary>
        /// Draws the legend in an 80 by 80 round rectangle at (480, 80): labels centered, shifted
        /// right by half the spare room when diastolic is shown, a vertical bar to their left and,
        /// for systolic-only data, a dot after the systolic text. E.g. text 40 wide and 20 high
        /// without sys-only gives spare 30, text at x 510, and a bar at 490, 10 wide.
        /// </summary>
        public void DrawBpGraphLegend(bool aHasSysOnly)
        {
            //
            //Obtaining an HDC to use FillRoundRect
            IntPtr lHdc = Program.FOffscreen.GetGraphicsMainBufferHdc();
            tmdDrawingSupport.DrawFilledRoundRect(lHdc,
                                                  new Rectangle(
                                                      480, 80,
                                                      80, 80),
                                                  tmdColors.Blue80, Color.White);

            // The device-context handle is released before drawing continues through
            // FBufferGraphics.
            Program.FOffscreen.ReleaseGraphicsMainBufferHdc(ref lHdc);
            SizeF lTextSize = Program.FOffscreen.FBufferGraphics.MeasureString(FDisplayGvLegendSystolic.Text,
                                                                               FDisplayGvLegendSystolic.Font);
            int lTextWidth = (int) Math.Round(lTextSize.Width);
            int lTextHeight = (int) Math.Round(lTextSize.Height);
            int lSpareWidth = (80 - lTextWidth)/2;
            if (!aHasSysOnly)
            {
                lSpareWidth = (lSpareWidth*3)/2;
            }
            int lXSpace = (lSpareWidth - lTextHeight/2)/2;
            FDisplayGvLegendSystolic.FBounds.X = 480 + lSpareWidth;
            FDisplayGvLegendDiastolic.FBounds.X = FDisplayGvLegendSystolic.Bounds.Left;
            tmdDrawingSupport.DrawLabel(FDisplayGvLegendSystolic);
            tmdDrawingSupport.DrawLabel(FDisplayGvLegendDiastolic);
            // The bar runs from a third of the text height below the systolic label's top down to
            // the diastolic label's bottom.
            Rectangle lLineRect = new Rectangle(480 + lXSpace,
                                                FDisplayGvLegendSystolic.Bounds.Top + lTextHeight/3,
                                                lTextHeight/2,
                                                FDisplayGvLegendDiastolic.Bounds.Bottom -
                                                (FDisplayGvLegendSystolic.Bounds.Top + lTextHeight/3));
            Brush lBrush = tmdDrawingSupport.GetBrushFromColor(Color.White);
            Program.FOffscreen.FBufferGraphics.FillRectangle(lBrush, lLineRect);
            if (aHasSysOnly)
            {
                // The dot is a circle as wide as the bar, placed after the systolic text plus the
                // same gap.
                lLineRect.Height = lLineRect.Width;
                lLineRect.X = FDisplayGvLegendSystolic.Bounds.Left + lTextWidth + lXSpace;
                Program.FOffscreen.FBufferGraphics.FillEllipse(lBrush, lLineRect);
            }
            tmdDrawingSupport.ReleaseBrush(ref lBrush);
        }

        /// <summary>
        /// Draws the y axis as two adjacent lines, then a horizontal line at each step from minimum
        /// to maximum pressure; every other line, starting with the minimum, is doubled and labeled
        /// on the left, right-aligned between x 0 and 86. The pressure units label is drawn last.
        /// </summary>
        public void DrawBpGraphBackground()
        {
            Graphics lGraphics = Program.FOffscreen.FBufferGraphics;
            lGraphics.DrawLine(FWhitePen, FBpGraphMinX, FBpGraphMinY, FBpGraphMinX, FBpGraphMaxY);
            lGraphics.DrawLine(FWhitePen, FBpGraphMinX + 1, FBpGraphMinY, FBpGraphMinX + 1, FBpGraphMaxY);
            int lYDraw;
            bool lWantNumber = true;
            FBpGraphLabel.FBounds.X = 0;
            FBpGraphLabel.FBounds.Width = FBpGraphMinX - 9;
            FBpGraphLabel.TextAlign = ContentAlignment.TopRight;
            // The cast applies before the doubling: font size 14 gives (int)4.67 = 4, then 8.
            int lHalfTextHeight = (int) (FBpGraphLabel.Font.Size/3f)*2;
            for (int l = FBpGraphMinPressure; l <= FBpGraphMaxPressure; l += FBpGraphPressureStepSize)
            {
                lYDraw = GetBpGraphYFromPressure(l);
                lGraphics.DrawLine(FWhitePen, FBpGraphMinX, lYDraw, FBpGraphMaxX, lYDraw);
                if (lWantNumber)
                {
                    lGraphics.DrawLine(FWhitePen, FBpGraphMinX, lYDraw + 1, FBpGraphMaxX, lYDraw + 1);
                    FBpGraphLabel.FBounds.Y = lYDraw - lHalfTextHeight;
                    FBpGraphLabel.Text = smiPressureSupport.PressureValueToString(l);
                    tmdDrawingSupport.DrawLabel(FBpGraphLabel);
                }
                lWantNumber = !lWantNumber;
            }
            tmdDrawingSupport.DrawLabel(FDisplayGvUnitsGraphPressure, 90);
        }

        /// <summary>
        /// Returns the index less one while it is 10 or below, and 10 above that, e.g. 5 gives 4,
        /// 10 gives 9 and 15 gives 10.
        /// </summary>
        private int GetDisplayIndex(int aSelectedIndex)
        {
            int lIndexOffset = 1;
            if (aSelectedIndex > cMaxFirstScreenSelectedIndex)
            {
                lIndexOffset = (aSelectedIndex - cMaxFirstScreenSelectedIndex);
            }
            return (aSelectedIndex - lIndexOffset);
        }

        /// <summary>
        /// Picks the first reading number shown so the selection sits near slot 7 of the visible
        /// window. For example, with 20 readings and 11 slots, selecting 10 gives base 3 (10 - 7),
        /// and selecting 18 gives base 10 (20 - 10). The result is never below 1.
        /// </summary>
        public int GetDisplayBaseReadingNumber(int aSelectedReadingNumber, int aTotalReadingCount, int aTotalDisplayCount)
        {
            // With 11 or fewer readings the base stays 1.
            int lBaseReadingNumber = 1;
            if ((aTotalReadingCount - 1) > cMaxSelectedDisplayIndex)
            {
                // Near the end of the list, with fewer than 3 readings after the selection when
                // there are 11 slots, the window is pinned to show the last readings, e.g. 20
                // readings with 19 selected give base 10.
                if ((aTotalReadingCount - aSelectedReadingNumber) <
                    ((aTotalDisplayCount - 1) - cIdealSelectedDisplayIndex))
                {
                    lBaseReadingNumber = (aTotalReadingCount - aTotalDisplayCount) + 1;
                    if (lBaseReadingNumber > aSelectedReadingNumber)
                    {
                        lBaseReadingNumber = aSelectedReadingNumber;
                    }
                }
                else if (aSelectedReadingNumber > (cIdealSelectedDisplayIndex + 1))
                {
                    if ((cMaxSelectedDisplayIndex - cIdealSelectedDisplayIndex) >
                        (aTotalReadingCount - aSelectedReadingNumber))
                        lBaseReadingNumber = aTotalReadingCount - cMaxSelectedDisplayIndex;
                    else
                        lBaseReadingNumber = aSelectedReadingNumber - cIdealSelectedDisplayIndex;
                }
            }

            if (lBaseReadingNumber < 1)
            {
                lBaseReadingNumber = 1;
            }
            return lBaseReadingNumber;
        }

        /// <summary>
        /// Values of 0 or less count as missing.
        /// </summary>
        private bool IsValidReading(int aValue)
        {
            return (aValue > 0);
        }


        /// <summary>
        /// Draws one reading in its slot as a bar 15 wide from systolic down to diastolic, or as a
        /// 15-pixel dot at systolic when diastolic is missing; white when selected, Blue40
        /// otherwise. Returns true only for the dot, and false also when nothing was drawn. E.g.
        /// slot 2 starts at x 95 + 62 + 7 = 164.
        /// </summary>
        public bool DrawBpGraphReading(int aDisplayIndex, smiBpReading aBpReading, bool aIsSelected)
        {
            Brush lBarBrush;
            bool lReadingIsSysOnly = false;
            Rectangle lBarRect = new Rectangle();
            lBarRect.Width = FBpGraphItemSlotWidth/2;
            lBarRect.X = FBpGraphMinX + (FBpGraphItemSlotWidth*aDisplayIndex) + (lBarRect.Width/2);
            if (aIsSelected)
            {
                lBarBrush = tmdDrawingSupport.GetBrushFromColor(Color.White);
            }
            else
            {
                lBarBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Blue40);
            }
            try
            {
                if (IsValidReading(aBpReading.SystolicReading.ClampedValue) &&
                    IsValidReading(aBpReading.DiastolicReading.ClampedValue))
                {
                    lBarRect.Y = GetBpGraphYFromPressure(aBpReading.SystolicReading.ClampedValue);
                    lBarRect.Height = GetBpGraphYFromPressure(aBpReading.DiastolicReading.ClampedValue) - lBarRect.Top;
                    Program.FOffscreen.FBufferGraphics.FillRectangle(lBarBrush, lBarRect);
                    // An alarmed systolic recolors the top half, e.g. height 41 gives 20; the full
                    // height is restored for the diastolic step.
                    if (aBpReading.SystolicReading.IsOutOfRange || aBpReading.SystolicReading.IsAlarmed)
                    {
                        int lHalfHeight = lBarRect.Height;
                        lBarRect.Height = lBarRect.Height/2;
                        Program.FOffscreen.FBufferGraphics.FillRectangle(FBpAlarmBrush, lBarRect);
                        lBarRect.Height = lHalfHeight;
                    }
                    // An alarmed diastolic recolors the bottom half rounded up, e.g. height 41
                    // gives 21 pixels up from the bottom.
                    if (aBpReading.DiastolicReading.IsOutOfRange || aBpReading.DiastolicReading.IsAlarmed)
                    {
                        int lHalfHeight = (lBarRect.Height + 1)/2;
                        lBarRect.Y = lBarRect.Bottom - lHalfHeight;
                        lBarRect.Height = lHalfHeight;
                        Program.FOffscreen.FBufferGraphics.FillRectangle(FBpAlarmBrush, lBarRect);
                    }
                }
                else if (IsValidReading(aBpReading.SystolicReading.ClampedValue))
                {
                    // Sys only so draw a circle instead of a bar
                    lBarRect.Y = GetBpGraphYFromPressure(aBpReading.SystolicReading.ClampedValue) - lBarRect.Width/2;
                    lBarRect.Height = lBarRect.Width;
                    if (aBpReading.SystolicReading.IsOutOfRange || aBpReading.SystolicReading.IsAlarmed)
                    {
                        Program.FOffscreen.FBufferGraphics.FillEllipse(FBpAlarmBrush, lBarRect);
                    }
                    else
                    {
                        Program.FOffscreen.FBufferGraphics.FillEllipse(lBarBrush, lBarRect);
                    }
                    lReadingIsSysOnly = true;
                }
                else
                {
                    // No valid reading so don't redraw anything.
                    return false;
                }
            }
            finally
            {
                // Runs on the early return too, so the brush from GetBrushFromColor is released on
                // every path.
                tmdDrawingSupport.ReleaseBrush(ref lBarBrush);
            }
            return lReadingIsSysOnly;
        }

        /// <summary>
        /// Fills a downward triangle above the rectangle and an upward one below it, each as wide
        /// as the rectangle and that tall, with bases 1.5 widths away. E.g. width 10, top 100 and
        /// height 50 give a base at y 85 with its tip at 95, and a base at 165 with its tip at 155.
        /// </summary>
        public void DrawBpGraphReadingHighlightTriangles(Rectangle aRectangle, Brush aBrush)
        {
            FBpGraphSelectedTriangle[0].X = aRectangle.Left;
            FBpGraphSelectedTriangle[0].Y = aRectangle.Top - ((3*aRectangle.Width)/2);
            FBpGraphSelectedTriangle[1].X = aRectangle.Right;
            FBpGraphSelectedTriangle[1].Y = FBpGraphSelectedTriangle[0].Y;
            FBpGraphSelectedTriangle[2].X = aRectangle.Left + (aRectangle.Width/2);
            FBpGraphSelectedTriangle[2].Y = FBpGraphSelectedTriangle[0].Y + aRectangle.Width;
            Program.FOffscreen.FBufferGraphics.FillPolygon(aBrush, FBpGraphSelectedTriangle);
            FBpGraphSelectedTriangle[0].Y = aRectangle.Top + aRectangle.Height + ((3*aRectangle.Width)/2);
            FBpGraphSelectedTriangle[1].Y = FBpGraphSelectedTriangle[0].Y;
            FBpGraphSelectedTriangle[2].Y = FBpGraphSelectedTriangle[0].Y - aRectangle.Width;
            Program.FOffscreen.FBufferGraphics.FillPolygon(aBrush, FBpGraphSelectedTriangle);
        }

        /// <summary>
        /// Highlight the selected bp screen index on the Graph View screen,
        /// above the horizontal axis first, then below it.
        /// </summary>
        /// <param name="aSelectedDisplayIndex"></param>
        public void DrawBpGraphReadingHighlightBackground(int aSelectedDisplayIndex)
        {
            // A negative index means no selection, and nothing is drawn.
            if (aSelectedDisplayIndex < 0)
            {
                return;
            }
            // Fills with Blue100: the upper part spans the slot from y 88 through 278, the lower
            // part from y 282 to the bottom of the center screen area, so rows 279 to 281 are left
            // as they are.
            Brush lWhiteBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Blue100);
            Rectangle lHighlightRect = new Rectangle(FBpGraphMinX + (FBpGraphItemSlotWidth*aSelectedDisplayIndex),
                                                     FBpGraphMaxY, FBpGraphItemSlotWidth,
                                                     ((FBpGraphMinY - 1) - FBpGraphMaxY));
            Program.FOffscreen.FBufferGraphics.FillRectangle(lWhiteBrush, lHighlightRect);
            lHighlightRect.Y = FBpGraphMinY + 2;
            lHighlightRect.Height = (Program.FOffscreen.CenterScreenBounds.Bottom - (FBpGraphMinY + 2));
            Program.FOffscreen.FBufferGraphics.FillRectangle(lWhiteBrush, lHighlightRect);
            tmdDrawingSupport.ReleaseBrush(ref lWhiteBrush);
        }

        /// <summary>
        /// Writes reading numbers under the 11 slots starting at aBaseReadingNumber, stopping past
        /// the study's maximum reading count; numbers above aTotalCount are drawn in Blue60, and
        /// the label's own brush is restored afterwards.
        /// </summary>
        public void DrawBpGraphReadingLabels(int aTotalCount, int aBaseReadingNumber)
        {
            FBpGraphLabel.FBounds.Width = FBpGraphItemSlotWidth;
            // Labels sit a third of the font size below the graph's bottom line, centered in each
            // 31-pixel slot.
            FBpGraphLabel.FBounds.Y = FBpGraphMinY + (int) (FBpGraphLabel.Font.Size/3f);
            FBpGraphLabel.TextAlign = ContentAlignment.TopCenter;
            int lReadingNumber;
            Brush lLightBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Blue60);
            Brush lSavedBrush = FBpGraphLabel.Brush;
            for (int l = 0; l < cMaxBpScreenDisplayCount; l++)
            {
                FBpGraphLabel.FBounds.X = FBpGraphMinX + (l*FBpGraphLabel.Bounds.Width);
                lReadingNumber = aBaseReadingNumber + l;
                if (lReadingNumber > tmdStudyInfo.cMaxBpReadingCount)
                    break;
                if (lReadingNumber > aTotalCount)
                {
                    FBpGraphLabel.Brush = lLightBrush;
                }
                FBpGraphLabel.Text = lReadingNumber.ToString();
                tmdDrawingSupport.DrawLabel(FBpGraphLabel);
            }
            FBpGraphLabel.Brush = lSavedBrush;
            tmdDrawingSupport.ReleaseBrush(ref lLightBrush);
        }
    }

}
