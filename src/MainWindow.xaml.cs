/*
 * Desktop window for a label printer reached through a BY_281 object over USB. When the connection
 * comes up, it reads the printer's identity and settings into the controls. When the user changes
 * a control, it writes that setting back. It also runs device actions such as self-test printing,
 * sensor calibration, paper learning and locating, and launches an external updater for .bprt
 * files. Every device call takes a callback with an OperationResult, and each callback pushes its
 * UI change through the control's dispatcher. Private fields cache each setting's last known
 * value; read callbacks set the cache before the control, so change handlers see no difference and
 * send nothing back, while a checkbox-driven timer polls live status once a second.
 */
using Beeprt.Printers;
using System;
using System.Linq;
using System.Windows;
using Beeprt.Utils;
using System.Timers;
using System.Diagnostics;

namespace FactoryTool
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Single device object for the window's lifetime, created and connected in the constructor
        /// and disconnected in Window_Closing.
        /// </summary>
        BY_281 by281;

        /// <summary>
        /// Null until real-time status is first switched on; a new timer is created each time it is
        /// switched on.
        /// </summary>
        System.Timers.Timer RealTimeStatusTimer;

        /// <summary>
        /// Last speed value read from or written to the printer; it equals the speed combo's index,
        /// so handlers compare SelectedIndex with it directly.
        /// </summary>
        int _spped;
        /// <summary>
        /// Last density on the device scale, which is one above the density combo index: device
        /// value 1 is index 0.
        /// </summary>
        int _density;
        /// <summary>
        /// Last paper type as the integer value of BY_281.PaperType, not the locate combo index.
        /// </summary>
        int _paperType;

        /// <summary>
        /// Gap offset as last read or written; btn_GapOffset_Click sends only when the parsed text
        /// differs from it.
        /// </summary>
        int _gapOffset;
        /// <summary>
        /// Gap height as last read or written, compared the same way by btn_GapHeight_Click.
        /// </summary>
        int _gapHeight;

        /// <summary>
        /// Mirrors the device close-locate flag; the Checked and Unchecked handlers write only when
        /// the checkbox state differs from it.
        /// </summary>
        bool _closeLocate;

        /// <summary>
        /// Language byte as BY_281.Language casts it, compared with the selection in
        /// cBox_Language_SelectionChanged.
        /// </summary>
        byte _language;

        //序列号
        private string _sn = "22";

        public MainWindow()
        {
            InitializeComponent();
            // Makes the window its own binding source, so XAML bindings resolve against this
            // window's members.
            this.DataContext = this;
            by281 = new BY_281();
            // Subscribed before Connect, so a connection change reported during Connect still
            // reaches the handler that loads all settings.
            by281.USBConnectionChanged += By281_USBConnectionChanged;
            by281.Connect();

            // Appends the Version resource to the title; FindResource throws if the key is
            // missing.
            this.Title += " " + this.FindResource("Version");
        }

        /// <summary>
        /// 连接状态该变时触发的事件
        /// </summary>
        /// <param name="isConneced"></param>
        private void By281_USBConnectionChanged(bool isConneced)
        {
            // On connect, nine refresh methods start ten reads one after another; each read
            // finishes in its own callback, so controls fill in as each reply arrives.
            if (isConneced)
            {
                // Model and firmware version go first so the header labels turn green as soon as
                // the printer answers.
                UpdtaeModelAndSoftwareVersion();
                UpdtaeSN();
                UpdtaeSpeed();
                UpdtaeDensity();
                UpdtaePaperType();
                UpdtaeGapOffset();
                UpdtaeGapHeight();
                UpdtaeCloseLocate();
                UpdtaeLanguage();
            }
            else
            {
                // On disconnect, the version, model and status labels go back to placeholders;
                // Dispatcher.Invoke lets this work on whichever thread raises the event.
                lb_SoftwareVersion.Dispatcher.Invoke(new Action(() =>
                {
                    lb_SoftwareVersion.Content = "---";
                    lb_SoftwareVersion.Foreground=System.Windows.Media.Brushes.Red;
                }));
                lb_Model.Dispatcher.Invoke(new Action(() =>
                {
                    lb_Model.Content = this.FindResource("t_printerNotConnect");
                    lb_Model.Foreground = System.Windows.Media.Brushes.Red;
                }));
                lb_status.Dispatcher.Invoke(new Action(() =>
                {
                    lb_status.Content = "---";
                    lb_status.Foreground = System.Windows.Media.Brushes.Red;
                }));

                // Runs after the red reset just above, so lb_status ends as '---' in black.
                lb_status.Dispatcher.Invoke(new Action(() =>
                {
                    lb_status.Content = "---";
                    lb_status.Foreground = System.Windows.Media.Brushes.Black;
                }));
            }
        }


        /// <summary>
        /// 刷新打印机实时状态
        /// </summary>
        void RealTimeStatusTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread every second while real-time status is on; any
            // exception from the four reads is caught and ignored, and the next tick tries again.
            try
            {
                // Skips the tick while USB is down, leaving the last shown values in place.
                if (by281.IsUSBConnected)
                {
                    // Each read has a 1000 ms timeout; the four reads start back to back and each
                    // updates only its own label.
                    by281.ReadTemperature(1000, (OperationResult ar) =>
                    {
                        lb_Temperature.Dispatcher.Invoke(new Action(() =>
                        {
                            // Temperature is the integer from ToInt with a Celsius suffix, so a
                            // reading of 38 shows '38 ℃'.
                            lb_Temperature.Content = (ar.ToInt()) + " ℃";
                        }));
                    });

                    by281.ReadADCTransmission(1000, (OperationResult ar) =>
                    {
                        lb_ADC_T.Dispatcher.Invoke(new Action(() =>
                        {
                            // Raw integer reading from the transmission sensor, shown without
                            // units.
                            lb_ADC_T.Content = ""+ar.ToInt();
                        }));
                    });

                    by281.ReadADCReflection(1000, (OperationResult ar) =>
                    {
                        lb_ADC_R.Dispatcher.Invoke(new Action(() =>
                        {
                            // Raw integer reading from the reflection sensor, shown without units.
                            lb_ADC_R.Content = ""+ar.ToInt();
                        }));
                    });

                    by281.ReadPaperStatus(1000, (OperationResult ar) =>
                    {
                        lb_Paper.Dispatcher.Invoke(new Action(() =>
                        {
                            // A value of 0 means paper is present; any other value shows the
                            // no-paper text.
                            lb_Paper.Content = ar.ToInt() == 0 ? this.FindResource("t_hasPaper") : this.FindResource("t_noPaper");
                        }));
                    });
                }
            }
            catch (Exception)
            {
            }


        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stops polling so no further tick starts reads while the window closes; the timer is
            // null if real-time status was never turned on.
            base.OnClosing(e);
            if (RealTimeStatusTimer != null)
            {
                RealTimeStatusTimer.Stop();
            }
        }


        /// <summary>
        /// 读取打印机机型和底层软件版本号
        /// </summary>
        private void UpdtaeModelAndSoftwareVersion()
        {

            // Neither callback inspects the result: the label shows the result's string form and
            // turns green once a reply arrives.
            by281.ReadModel(1000, (OperationResult ar) =>
            {

                lb_Model.Dispatcher.Invoke(new Action(() =>
                {
                    lb_Model.Content = "" + ar;
                    lb_Model.Foreground = System.Windows.Media.Brushes.Green;
                }));
            });

            by281.ReadSoftwareVersion(1000, (OperationResult ar) =>
            {
                lb_SoftwareVersion.Dispatcher.Invoke(new Action(() =>
                {
                    lb_SoftwareVersion.Content = "" + ar;
                    lb_SoftwareVersion.Foreground = System.Windows.Media.Brushes.Green;
                }));
            });

        }

        /// <summary>
        /// 读取SN码
        /// </summary>
        private void UpdtaeSN()
        {
            by281.ReadSN(1000, (OperationResult ar) =>
            {
                // The serial number is stored from the callback before the label update is
                // dispatched, so _sn holds the latest reply even before the label shows it.
                _sn = "" + ar;
                lb_SN.Dispatcher.Invoke(new Action(() =>
                {
                    lb_SN.Content = _sn;
                }));
            });
        }

        /// <summary>
        /// 读取打印速度
        /// </summary>
        private void UpdtaeSpeed()
        {
            by281.ReadSpeed(1000, (OperationResult ar) =>
            {
                // Only a one-byte reply is accepted; null or any other length leaves both the
                // field and the combo unchanged.
                byte[] speed = ar.Data;
                if (speed != null && speed.Length == 1)
                {
                    // The field is set before SelectedIndex, so cBox_Speed_SelectionChanged finds
                    // them equal and does not write the value back.
                    _spped = speed[0];
                    cBox_Speed.Dispatcher.Invoke(new Action(() =>
                    {
                        cBox_Speed.SelectedIndex = speed[0];
                    }));
                }
            });
        }

        /// <summary>
        /// 读取语言设置
        /// </summary>
        private void UpdtaeLanguage()
        {
            by281.ReadLanguage(1000, (OperationResult ar) =>
            {
                // Same one-byte rule as the speed read; a reply of any other length is ignored.
                byte[] language = ar.Data;
                if (language != null && language.Length == 1)
                {
                    // Cached before the combo changes for the same reason as speed; the byte goes
                    // straight into SelectedIndex, which the write handler maps as 0 English and 1
                    // Chinese.
                    _language = language[0];
                    cBox_Language.Dispatcher.Invoke(new Action(() =>
                    {
                        cBox_Language.SelectedIndex = language[0];
                    }));
                }
            });
        }

        /// <summary>
        /// 读取浓度
        /// </summary>
        private void UpdtaeDensity()
        {
            by281.ReadDensity(1000, (OperationResult ar) =>
            {
                byte[] density = ar.Data;
                if (density != null && density.Length == 1)
                {
                    _density = density[0];
                    cBox_Density.Dispatcher.Invoke(new Action(() =>
                    {
                        // Device density starts at 1, so a density of 3 selects index 2; a reply
                        // of 0 gives index -1, which clears the selection.
                        cBox_Density.SelectedIndex = density[0]-1;
                    }));
                }
            });
        }

        /// <summary>
        /// 读取GapOffset 缝隙偏移
        /// </summary>
        private void UpdtaeGapOffset()
        {
            by281.ReadGapOffset(1000, (OperationResult ar) =>
            {
                byte[] gapOffset = ar.Data;
                // Exactly four bytes are required; Utils.GetIntFrom4Bytes turns them into the
                // offset, which is shown as text.
                if (gapOffset != null && gapOffset.Length == 4)
                {
                    _gapOffset = Beeprt.Utils.Utils.GetIntFrom4Bytes(gapOffset);
                    tBox_GapOffset.Dispatcher.Invoke(new Action(() =>
                    {
                        tBox_GapOffset.Text = ""+_gapOffset;
                    }));
                }
            });
        }

        /// <summary>
        /// 读取GapHeight 缝隙高度
        /// </summary>
        private void UpdtaeGapHeight()
        {
            by281.ReadGapHeight(1000, (OperationResult ar) =>
            {
                byte[] gapHeight = ar.Data;
                if (gapHeight != null && gapHeight.Length == 2)
                {
                    // Two bytes, high byte first: the bytes 0x01 and 0x2C give 1*256 + 44 = 300.
                    _gapHeight = gapHeight[0]*256+gapHeight[1];
                    tBox_GapHeight.Dispatcher.Invoke(new Action(() =>
                    {
                        tBox_GapHeight.Text = "" + _gapHeight;
                    }));
                }
            });
        }


        /// <summary>
        /// 读取PaperType纸张类型
        /// </summary>
        private void UpdtaePaperType()
        {
            by281.ReadPaperType(1000, (OperationResult ar) =>
            {
                byte[] paperType = ar.Data;
                if (paperType != null && paperType.Length == 1)
                {
                    _paperType = paperType[0];
                    // Maps the device enum to combo positions Gap 0, Hole 1 and BlackLabel 2; an
                    // unrecognised type falls back to index 0, while _paperType keeps the raw
                    // value.
                    int sel = 0;
                    if (_paperType == (int)BY_281.PaperType.Gap)
                    {
                        sel = 0;
                    }
                    else if (_paperType == (int)BY_281.PaperType.Hole)
                    {
                        sel = 1;
                    }
                    else if (_paperType == (int)BY_281.PaperType.BlackLabel)
                    {
                        sel = 2;
                    }
                    cBox_Locate.Dispatcher.Invoke(new Action(() =>
                    {
                        cBox_Locate.SelectedIndex = sel;
                    }));
                }
            });
        }


        /// <summary>
        /// 读取CloseLocate开盖接纸
        /// </summary>
        private void UpdtaeCloseLocate()
        {
            by281.ReadCloseLocate(1000, (OperationResult ar) =>
            {
                byte[] closeLocated = ar.Data;
                if (closeLocated != null && closeLocated.Length == 1)
                {
                    // Only 1 counts as enabled; any other byte reads as disabled.
                    if (closeLocated[0] == 1)
                    {
                        _closeLocate = true;
                    }
                    else
                    {
                        _closeLocate = false;
                    }
                    cBox_CloseLocate.Dispatcher.Invoke(new Action(() =>
                    {
                        // IsChecked is set after _closeLocate, so the Checked and Unchecked
                        // handlers see no change and send nothing.
                        cBox_CloseLocate.IsChecked=_closeLocate;
                    }));
                }
            });
        }


        private void btn_printSelf_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing while USB is down; the status label is set directly here because a
            // click handler runs on the UI thread.
            if (by281.IsUSBConnected)
            {
                lb_status.Content = this.FindResource("t_sendSelfTestPage");
                lb_status.Foreground = System.Windows.Media.Brushes.Red;
                // Success is judged by whether the result's text contains 'OK'; the result label
                // is updated through the dispatcher.
                by281.PrintSelfInfo((OperationResult ar) =>
                {
                    string msg = ar.ToString();
                    if (msg.Contains("OK"))
                    {
                        lb_status.Dispatcher.Invoke(new Action(() =>
                        {
                            lb_status.Content = this.FindResource("t_sendSelfTestPageSuccess");
                            lb_status.Foreground = System.Windows.Media.Brushes.Green;
                        }));
                    }
                    else
                    {
                        lb_status.Dispatcher.Invoke(new Action(() =>
                        {
                            lb_status.Content = this.FindResource("t_sendSelfTestPageFailed");
                            lb_status.Foreground = System.Windows.Media.Brushes.Red;
                        }));
                    }

                });
            }
        }


        /// <summary>
        /// 更新模块
        /// </summary>
        private void btn_appUadate_Click(object sender, RoutedEventArgs e)
        {
            // The updater must exist at libs\Bootloader_Cmd.exe relative to the current working
            // directory, and the chosen file must end in .bprt, in any letter case.
            string path = tbox_appPath.Text;
            if (System.IO.File.Exists("libs\\Bootloader_Cmd.exe"))
            {
                lb_Progress.Content = this.FindResource("t_perpareUpdata");
                lb_Progress.Foreground = System.Windows.Media.Brushes.Green;
                if (path.ToLower().EndsWith(".bprt"))
                {
                    // The path is wrapped in double quotes so spaces stay in one argument, and it
                    // is followed by the -r switch.
                    exec(@"libs\Bootloader_Cmd.exe", string.Format(@"""{0}""", path) +" -r");
                }
                else
                {
                    lb_Progress.Content = this.FindResource("t_selectApp");
                    lb_Progress.Foreground = System.Windows.Media.Brushes.Red;
                }
            }
            else
            {

                lb_Progress.Content = this.FindResource("t_cantFindUpdater");
                lb_Progress.Foreground = System.Windows.Media.Brushes.Red;
            }
        }

        /// <summary>
        /// Starts the program hidden with standard output redirected, which requires
        /// UseShellExecute to be false. Each output line is handed to processOutputDataReceived.
        /// The method returns at once and does not wait for the process to exit.
        /// </summary>
        public void exec(string exePath, string parameters)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = exePath;//assign fileName
            process.StartInfo.Arguments = parameters;//assign arrgs
            process.StartInfo.UseShellExecute = false;//don't use it
            process.StartInfo.CreateNoWindow = true;//no new window
            process.StartInfo.RedirectStandardOutput = true;//redirectStandardOutput or other IO
            process.Start();//start the process
            process.BeginOutputReadLine();//begin IO read chang(line)
            process.OutputDataReceived += processOutputDataReceived;//set the listener
        }

        /// <summary>
        /// Handles updater output lines of the form progress#message: '45#Writing' sets the
        /// progress bar to 45 and the label to 'Writing'.
        /// </summary>
        void processOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            string s = "";
            string msg = "";
            // Data is null when the output stream ends; that call changes nothing.
            if (e.Data != null)
            {
                // Only the first two fields are used, so for 'a#b#c' the 'c' part is dropped.
                var vs = e.Data.Split('#');
                if (vs != null && vs.Length > 1)
                {
                    s = vs[0];
                    msg = vs[1];
                }
                else
                {
                    // A line without '#' leaves s empty, so the parse below fails and the whole
                    // line becomes the label text.
                    msg = e.Data;
                }
                short sValue = 0;
                // The bar moves only when the part before '#' parses as a short; the message is
                // shown in both branches.
                if (short.TryParse(s, out sValue))
                {
                    // Output events arrive off the UI thread, so both controls are updated through
                    // their dispatchers.
                    pb.Dispatcher.Invoke(new Action(() =>
                    {
                        pb.Value = sValue;
                    }));
                    lb_Progress.Dispatcher.Invoke(new Action(() =>
                    {
                        lb_Progress.Content = msg;
                    }));
                }
                else
                {
                    lb_Progress.Dispatcher.Invoke(new Action(() =>
                    {
                        lb_Progress.Content = msg;
                    }));
                }
            }
        }

        /// <summary>
        /// 选择新的bprt文件
        /// </summary>
        private void btn_appBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms dialog with the filter from the t_appFilter resource; the
            // chosen path goes into tbox_appPath, where btn_appUadate_Click reads it.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = (string)this.FindResource("t_appFilter");
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbox_appPath.Text = openFileDialog.FileName;
            }
        }


        private void btn_Locate_Click(object sender, RoutedEventArgs e)
        {
            if (by281.IsUSBConnected)
            {
                // Sent with no callback, so nothing reports success or failure.
                by281.Locate();
            }
        }

        /// <summary>
        /// 改变打印速度
        /// </summary>
        private void cBox_Speed_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Skips the write when the index equals the cached speed, which is the case right
            // after UpdtaeSpeed sets the control.
            if (by281.IsUSBConnected && cBox_Speed.SelectedIndex != _spped)
            {
                lb_status.Content = "";
                // The cache takes the new value before the write is sent, whatever the result
                // turns out to be.
                _spped = cBox_Speed.SelectedIndex;
                by281.WriteSpeed(_spped, 1000, (OperationResult ar) =>
                {
                    string msg = ar.ToString();
                    if (msg.Contains("OK"))
                    {
                        lb_status.Dispatcher.Invoke(new Action(() =>
                        {
                            lb_status.Content = this.FindResource("t_setSpeedSuccess");
                            lb_status.Foreground = System.Windows.Media.Brushes.Green;
                        }));
                    }
                    else
                    {
                        lb_status.Dispatcher.Invoke(new Action(() =>
                        {
                            lb_status.Content = this.FindResource("t_setSpeedFailed");
                            lb_status.Foreground = System.Windows.Media.Brushes.Red;
                        }));
                    }
                });
            }
        }

        /// <summary>
        /// 改变打印浓度
        /// </summary>
        private void cBox_Density_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Compares against _density - 1 because the combo is zero-based and the device scale
            // starts at 1.
            if (by281.IsUSBConnected && cBox_Density.SelectedIndex != (_density-1))
            {
                lb_status.Content = "";
                // Index 4 is sent as density 5.
                _density = cBox_Density.SelectedIndex +1;
                by281.WriteDensity(_density, 1000, (OperationResult ar) =>
                {
                    string msg = ar.ToString();
                    if (msg.Contains("OK"))
                    {
                        lb_status.Dispatcher.Invoke(new Action(() =>
                        {
                            lb_status.Content = this.FindResource("t_setDensitySuccess");
                            lb_status.Foreground = System.Windows.Media.Brushes.Green;
                        }));
                    }
                    else
                    {
                        lb_status.Dispatcher.Invoke(new Action(() =>
                        {
                            lb_status.Content = this.FindResource("t_setDensityFailed");
                            lb_status.Foreground = System.Windows.Media.Brushes.Red;
                        }));
                    }
                });
            }
        }

        /// <summary>
        /// 改变纸张类型
        /// </summary>
        private void cBox_Locate_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            if (by281.IsUSBConnected)
            {
                // Index 0, and any index outside 0 to 2 such as -1 with no selection, sends Gap.
                BY_281.PaperType paperType = BY_281.PaperType.Gap;
                if (cBox_Locate.SelectedIndex == 0)
                    paperType = BY_281.PaperType.Gap;
                else if (cBox_Locate.SelectedIndex == 1)
                    paperType = BY_281.PaperType.Hole;
                else if (cBox_Locate.SelectedIndex == 2)
                    paperType = BY_281.PaperType.BlackLabel;

                // Compares enum values, not combo indexes, with the cache filled by
                // UpdtaePaperType; the cache is updated before the write is sent.
                if ((int)paperType != _paperType)
                {
                    lb_status.Content = "";
                    _paperType = (int)paperType;
                    by281.WritePaperType(paperType, 1000, (OperationResult ar) =>
                    {
                        string msg = ar.ToString();
                        if (msg.Contains("OK"))
                        {
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = this.FindResource("t_setLocateModelSuccess");
                                lb_status.Foreground = System.Windows.Media.Brushes.Green;
                            }));
                        }
                        else
                        {
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = this.FindResource("t_setLocateModelFailed");
                                lb_status.Foreground = System.Windows.Media.Brushes.Red;
                            }));
                        }
                    });
                }
            }



        }

        /// <summary>
        ///　校准黑标传感器
        /// </summary>
        private void btn_dac_Click(object sender, RoutedEventArgs e)
        {
            // Calibration needs confirmation; Cancel, or closing the box, returns before anything
            // is sent.
            var v = System.Windows.Forms.MessageBox.Show((string)this.FindResource("t_calibrateWarnning"),(string)this.FindResource("t_calibrateCaptiiong"), System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning);
            if (v == System.Windows.Forms.DialogResult.OK)
			{

            }
            else
            {
                return;
            }
            if (by281.IsUSBConnected)
            {
                lb_status.Content = this.FindResource("t_calibrateDAC");
                lb_status.Foreground = System.Windows.Media.Brushes.Green;
                // Calibration gets a 10000 ms timeout, compared with 1000 ms for ordinary reads
                // and writes.
                by281.CalibrateDACThreshold(10000, (OperationResult ar) =>
                {

                    string msg = ar.ToString();
                    if (msg.Contains("OK"))
                    {
                        lb_status.Dispatcher.Invoke(new Action(() =>
                        {
                            lb_status.Content = this.FindResource("t_calibrateSuccess");
                            lb_status.Foreground = System.Windows.Media.Brushes.Green;
                        }));
                    }
                    else
                    {
                        lb_status.Dispatcher.Invoke(new Action(() =>
                        {
                            lb_status.Content = this.FindResource("t_calibrateFailed");
                            lb_status.Foreground = System.Windows.Media.Brushes.Red;
                        }));
                    }


                });

            }
        }

        /// <summary>
        /// 纸张自学习
        /// </summary>
        private void btn_paperStudy_Click(object sender, RoutedEventArgs e)
        {
            if (by281.IsUSBConnected)
            {
                lb_status.Content = this.FindResource("t_paperStuding");
                lb_status.Foreground = System.Windows.Media.Brushes.Green;
                // Paper learning gets a 15000 ms timeout; the status shows the in-progress text
                // until the callback replaces it.
                by281.PaperStudy(15000, (OperationResult ar) =>
                {
                    string msg = ar.ToString();
                    if (msg.Contains("OK"))
                    {
                        lb_status.Dispatcher.Invoke(new Action(() =>
                        {
                            lb_status.Content = this.FindResource("t_paperStudySuccess");
                            lb_status.Foreground = System.Windows.Media.Brushes.Green;
                        }));
                    }
                    else
                    {
                        lb_status.Dispatcher.Invoke(new Action(() =>
                        {
                            lb_status.Content = this.FindResource("t_paperStudyFailed");
                            lb_status.Foreground = System.Windows.Media.Brushes.Red;
                        }));
                    }
                });
            }
        }

        /// <summary>
        /// 保存缝隙偏移设置
        /// </summary>
        private void btn_GapOffset_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            // Text that does not parse as an int is ignored and no message is shown.
            if (int.TryParse(tBox_GapOffset.Text, out i))
            {
                if (i != _gapOffset)
                {
                    // The cache takes the typed value before the write, and the status text in the
                    // callback is fixed text rather than a resource.
                    _gapOffset = i;
                    by281.WriteGapOffset(i, 1000, (OperationResult ar) =>
                    {
                        string msg = ar.ToString();
                        if (msg.Contains("OK"))
                        {
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = "缝隙偏移设置成功";
                                lb_status.Foreground = System.Windows.Media.Brushes.Green;
                            }));
                        }
                        else
                        {
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = "缝隙偏移设置失败";
                                lb_status.Foreground = System.Windows.Media.Brushes.Red;
                            }));
                        }
                    });
                }
            }
        }

        private void cBox_CloseLocate_Checked(object sender, RoutedEventArgs e)
        {
            // Writes only while the cache says disabled; the cache is set to true only after an OK
            // reply, so after a failed write it stays false.
            if (!_closeLocate)
            {
                if (by281.IsUSBConnected)
                {
                    by281.WriteCloseLocate(true, 1000, (OperationResult ar) =>
                    {
                        string msg = ar.ToString();
                        if (msg.Contains("OK"))
                        {
                            _closeLocate = true;
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = "盒盖定位已打开";
                                lb_status.Foreground = System.Windows.Media.Brushes.Green;
                            }));
                        }
                        else
                        {
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = "盒盖定位设置失败";
                                lb_status.Foreground = System.Windows.Media.Brushes.Red;
                            }));
                        }
                    });
                }
            }
        }

        private void cBox_CloseLocate_Unchecked(object sender, RoutedEventArgs e)
        {
            // Mirrors the Checked handler: writes false only while the cache says enabled, and
            // clears the cache only after an OK reply.
            if (_closeLocate)
            {
                if (by281.IsUSBConnected)
                {
                    by281.WriteCloseLocate(false, 1000, (OperationResult ar) =>
                    {
                        string msg = ar.ToString();
                        if (msg.Contains("OK"))
                        {
                            _closeLocate = false;
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = "盒盖定位已关闭";
                                lb_status.Foreground = System.Windows.Media.Brushes.Green;
                            }));
                        }
                        else
                        {
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = "盒盖定位设置失败";
                                lb_status.Foreground = System.Windows.Media.Brushes.Red;
                            }));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// 设置缝隙高度
        /// </summary>
        private void btn_GapHeight_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            if (int.TryParse(tBox_GapHeight.Text, out i))
            {
                // Same flow as the gap offset button: parse the text, compare with the cache,
                // update the cache, then write.
                if (i != _gapHeight)
                {
                    _gapHeight = i;
                    by281.WriteGapHeight(i, 1000, (OperationResult ar) =>
                    {
                        string msg = ar.ToString();
                        if (msg.Contains("OK"))
                        {
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = "缝隙高度设置成功";
                                lb_status.Foreground = System.Windows.Media.Brushes.Green;
                            }));
                        }
                        else
                        {
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = "缝隙高度设置失败";
                                lb_status.Foreground = System.Windows.Media.Brushes.Red;
                            }));
                        }
                    });
                }
            }
        }

        
        private void cBox_RealTimeStatus_Checked(object sender, RoutedEventArgs e)
        {
            // The settings grid is disabled while polling, so settings cannot be changed between
            // status reads.
            this.grid_set.IsEnabled = false;
            // A new one-second timer on each check; its ticks go to RealTimeStatusTimer_Elapsed.
            RealTimeStatusTimer = new Timer(1000);
            RealTimeStatusTimer.Elapsed += RealTimeStatusTimer_Elapsed;
            RealTimeStatusTimer.Start();
        }

        private void cBox_RealTimeStatus_Unchecked(object sender, RoutedEventArgs e)
        {
            // Stops and releases the timer, then re-enables the settings grid.
            RealTimeStatusTimer.Stop();
            RealTimeStatusTimer.Dispose();
            RealTimeStatusTimer.Close();
            this.grid_set.IsEnabled = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closes the USB connection as the window closes.
            by281.DisConnect();
        }


        private void cBox_Language_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (by281.IsUSBConnected)
            {
                // Index 1 selects Chinese; index 0 and every other index select English.
                BY_281.Language lan = BY_281.Language.English;
                if (cBox_Language.SelectedIndex == 0)
                    lan = BY_281.Language.English;
                else if (cBox_Language.SelectedIndex == 1)
                    lan = BY_281.Language.Chinese;
                // Compares the enum's byte value with the cache set by UpdtaeLanguage, so the
                // selection made by that read does not trigger a write.
                if ((byte)lan != _language)
                {
                    // Status shows '---' while the write is pending.
                    lb_status.Content = "---";
                    _language = (byte)lan;
                    by281.WriteLanguage(lan, 1000, (OperationResult ar) =>
                    {
                        string msg = ar.ToString();
                        if (msg.Contains("OK"))
                        {
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = this.FindResource("t_setLanguageSuccess");
                                lb_status.Foreground = System.Windows.Media.Brushes.Green;
                            }));
                        }
                        else
                        {
                            lb_status.Dispatcher.Invoke(new Action(() =>
                            {
                                lb_status.Content = this.FindResource("t_setLanguageFailed");
                                lb_status.Foreground = System.Windows.Media.Brushes.Red;
                            }));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Callback that handles a write result like the language write does: 'OK' in the result
        /// text shows the language success resource, and anything else shows the failure resource.
        /// </summary>
        void bp(OperationResult ar)
        {
            string msg = ar.ToString();
            if (msg.Contains("OK"))
            {
                lb_status.Dispatcher.Invoke(new Action(() =>
                {
                    lb_status.Content = this.FindResource("t_setLanguageSuccess");
                    lb_status.Foreground = System.Windows.Media.Brushes.Green;
                }));
            }
            else
            {
                lb_status.Dispatcher.Invoke(new Action(() =>
                {
                    lb_status.Content = this.FindResource("t_setLanguageFailed");
                    lb_status.Foreground = System.Windows.Media.Brushes.Red;
                }));
            }
        }


    }
}
