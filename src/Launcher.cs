/*
 * Builds a fixed-size WinForms window for starting or updating a game client in a chosen folder,
 * with a choice between internet and local-server connection. The constructor lays out every
 * control at fixed pixel positions, restores the saved folder and connection choice, and only then
 * attaches event handlers. Play and update both go through Work. Work blocks re-entry with the
 * busy flag, disables the inputs, and runs Updater on the thread pool under a
 * CancellationTokenSource. The Pause button and window closing both cancel that source. The folder
 * is kept in its own text file, while the connection choice goes through ConnectionPreference.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

internal class Launcher : Form {
    private readonly Color muted = Color.FromArgb(166, 184, 200);
    private readonly Color accent = Color.FromArgb(133, 217, 244);
    private readonly Label state = new Label();
    private readonly Label info = new Label();
    private readonly Label pathLabel = new Label();
    private readonly Label modeLabel = new Label();
    /// <summary>
    /// Assigned only in the constructor through MakeButton, which creates SoftButton instances.
    /// </summary>
    private readonly Button play, update, settingsButton, choose, pause;
    private readonly ComboBox network = new ComboBox();
    private readonly Panel settingsPanel = new Card();
    private readonly ProgressBar progress = new ProgressBar();
    private readonly ToolTip tips = new ToolTip();
    /// <summary>
    /// Full path of the text file that holds the client folder, next to the connection-choice file.
    /// </summary>
    private readonly string settings;
    private readonly string feed;
    /// <summary>
    /// Current client folder. RefreshSummary displays it, and Work copies it when an operation
    /// starts.
    /// </summary>
    private string folder;
    /// <summary>
    /// True while Work runs. It blocks a second operation and makes FormClosing refuse to close the
    /// window.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Non-null only during Work, which is why the pause and closing handlers check for null first.
    /// </summary>
    private CancellationTokenSource cancellation;

    public Launcher(string initialFolder, string feedUrl) {
        settings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalneTro", "client-folder.txt");
        feed = feedUrl;
        Text = "DALNETRO — лаунчер · тестовая версия 8";
        ClientSize = new Size(840, 660);
        Font = new Font("Segoe UI", 10);
        ForeColor = Color.FromArgb(236, 243, 249); BackColor = Color.FromArgb(10, 17, 26);
        FormBorderStyle = FormBorderStyle.FixedSingle; MaximizeBox = false; StartPosition = FormStartPosition.CenterScreen;
        using (var iconStream = typeof(Launcher).Assembly.GetManifestResourceStream("Launcher.ico")) Icon = new Icon(iconStream);

        var head = new Backdrop { Left = 0, Top = 0, Width = 840, Height = 310 };
        Controls.Add(head);
        head.Controls.Add(new PictureBox { Left = 28, Top = 22, Width = 194, Height = 228,
            Image = Assets.Load("Logo.png"), SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Transparent });
        AddLabel(head, "DALNETRO", 237, 75, 400, 56, 32f, FontStyle.Bold, Color.FromArgb(248, 235, 207));
        AddLabel(head, "HIGH FIVE  ×50", 241, 137, 360, 25, 12f, FontStyle.Bold, Color.FromArgb(228, 204, 157));
        AddLabel(head, "Lineage II High Five на dalnetro.example", 241, 179, 560, 30, 14f, FontStyle.Regular, Color.White);
        AddLabel(head, "ТЕСТОВАЯ ВЕРСИЯ", 648, 22, 180, 22, 9f, FontStyle.Bold, Color.FromArgb(230, 233, 237));
        state.SetBounds(32, 320, 704, 29); state.Font = new Font("Segoe UI", 15, FontStyle.Bold); Controls.Add(state);
        modeLabel.SetBounds(32, 357, 690, 24); modeLabel.ForeColor = muted; Controls.Add(modeLabel);
        // MakeButton returns a plain Button, so the cast is needed to reach the Gear property.
        settingsButton = MakeButton("", 756, 322, 52, 52, false);
        ((SoftButton)settingsButton).Gear = true; settingsButton.AccessibleName = "Настройки";
        settingsButton.BringToFront();
        tips.SetToolTip(settingsButton, "Настройки: папка игры и подключение");

        // Both cards, and the help line below them, sit inside the rectangle that settingsPanel
        // later covers (32..808 by 397..589). For that reason the settings toggle hides all three.
        var playCard = new Card { Left = 32, Top = 397, Width = 376, Height = 152, BackColor = Color.FromArgb(23, 34, 47) };
        var updateCard = new Card { Left = 424, Top = 397, Width = 384, Height = 152, BackColor = Color.FromArgb(23, 34, 47) };
        Controls.Add(playCard); Controls.Add(updateCard); RoundPanel(playCard); RoundPanel(updateCard);
        play = MakeButton("Играть", 16, 14, 166, 42, true, playCard);
        play.Font = new Font("Segoe UI", 12, FontStyle.Bold);
        AddLabel(playCard, "Запуск установленной Lineage II High Five\nна сервере dalnetro.example.\nНажми ещё раз для второго окна.", 16, 68, 346, 72, 10f, FontStyle.Regular, muted);
        update = MakeButton("Проверить обновления", 16, 14, 224, 42, false, updateCard);
        AddLabel(updateCard, "Скачает обновления и восстановит\nповреждённые файлы. Перед проверкой\nзакрой игру.", 16, 68, 354, 72, 10f, FontStyle.Regular, muted);
        // Stays hidden until Work starts an update; launches never show it.
        pause = MakeButton("Пауза", 256, 14, 112, 42, false, updateCard); pause.Visible = false;
        var help = new Label {
            Text = "Обновляй после объявления о новом патче. Перед каждым входом обновление не требуется.", Left = 32, Top = 561, Width = 776, Height = 24,
            Font = new Font("Segoe UI", 9), ForeColor = muted };
        Controls.Add(help);
        progress.SetBounds(32, 597, 776, 3); Controls.Add(progress);
        info.SetBounds(32, 612, 776, 42); info.Font = new Font("Segoe UI", 9); info.ForeColor = muted; Controls.Add(info);

        // Settings slide over the simple play card; the primary screen stays uncluttered.
        settingsPanel.SetBounds(32, 397, 776, 192);
        settingsPanel.BackColor = Color.FromArgb(23, 34, 47);
        settingsPanel.Visible = false;
        Controls.Add(settingsPanel); RoundPanel(settingsPanel);
        AddLabel(settingsPanel, "ПАПКА ИГРЫ", 16, 12, 500, 20, 9f, FontStyle.Bold, accent);
        pathLabel.SetBounds(16, 37, 520, 28); pathLabel.AutoEllipsis = true;
        settingsPanel.Controls.Add(pathLabel);
        choose = MakeButton("Изменить", 566, 28, 136, 36, false, settingsPanel);
        AddLabel(settingsPanel, "ПОДКЛЮЧЕНИЕ", 16, 78, 500, 20, 9f, FontStyle.Bold, accent);
        network.SetBounds(16, 105, 686, 30); network.DropDownStyle = ComboBoxStyle.DropDownList;
        network.Items.AddRange(new object[] { "Интернет — обычное подключение", "Локальный сервер — для компьютера в сети сервера" });
        settingsPanel.Controls.Add(network);
        AddLabel(settingsPanel, "Выбор сохраняется. После смены подключения обнови клиент.", 16, 151, 590, 32, 9f, FontStyle.Regular, muted);
        var back = MakeButton("← Назад", 624, 144, 136, 36, false, settingsPanel);
        back.AccessibleName = "Назад к запуску игры";

        // Uses the trimmed saved path if the file exists, otherwise a default under Documents. A
        // --folder argument overrides both and is made absolute. It is written to disk only when
        // SaveFolder runs.
        folder = File.Exists(settings) ? File.ReadAllText(settings).Trim() :
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DalneTro", "HighFive");
        if (!string.IsNullOrEmpty(initialFolder)) folder = Path.GetFullPath(initialFolder);
        // Index 1 means local server, so this mapping must match the item order above. It is set
        // before the handler below is attached, so restoring the choice does not trigger a save.
        network.SelectedIndex = ConnectionPreference.ReadLocal(ConnectionPreference.DefaultPath) ? 1 : 0;
        RefreshSummary();
        info.Text = "Лаунчер Lineage II High Five • dalnetro.example";

        // Every change of selection is saved at once. A failed save is shown through ShowError,
        // and the combo box keeps the new selection.
        network.SelectedIndexChanged += (s, e) => { try { ConnectionPreference.Save(ConnectionPreference.DefaultPath, network.SelectedIndex == 1); RefreshSummary(); info.Text = "Подключение сохранено. При смене режима сначала обнови клиент."; } catch (Exception ex) { ShowError(ex); } };
        // Toggles between the settings panel and the play/update area, because they occupy the
        // same space.
        settingsButton.Click += delegate { settingsPanel.Visible = !settingsPanel.Visible; help.Visible = playCard.Visible = updateCard.Visible = !settingsPanel.Visible; if (settingsPanel.Visible) settingsPanel.BringToFront(); tips.SetToolTip(settingsButton, settingsPanel.Visible ? "Закрыть настройки" : "Настройки: папка игры и подключение"); };
        back.Click += delegate { settingsPanel.Visible = false; help.Visible = playCard.Visible = updateCard.Visible = true; settingsButton.Focus(); };
        choose.Click += delegate {
            // The dialog opens at the current folder. Cancelling leaves folder untouched.
            using (var picker = new FolderBrowserDialog { Description = "Выбери папку клиента, содержащую system, или пустую папку", SelectedPath = folder }) {
                if (picker.ShowDialog() != DialogResult.OK) return;
                folder = picker.SelectedPath;
                try { SaveFolder(); RefreshSummary(); } catch (Exception ex) { ShowError(ex); }
            }
        };
        // Work handles failures inside its own try block. This outer catch covers anything thrown
        // before that block starts.
        play.Click += async delegate { try { await Work(false); } catch (Exception ex) { ShowError(ex); } };
        update.Click += async delegate { try { await Work(true); } catch (Exception ex) { ShowError(ex); } };
        // Only requests cancellation. Work reports a pause only if the background work ends with
        // OperationCanceledException.
        pause.Click += delegate { if (cancellation != null) cancellation.Cancel(); };
        // Closing during an operation is refused and the operation is cancelled. The user has to
        // close the window again once Work has finished.
        FormClosing += delegate(object sender, FormClosingEventArgs e) {
            if (busy) { e.Cancel = true; if (cancellation != null) cancellation.Cancel(); info.Text = "Завершаю текущую операцию. Затем окно можно закрыть."; }
        };
    }

    /// <summary>
    /// Clips the panel to a rounded rectangle with 24-pixel corner arcs, drawn clockwise from the
    /// top-left at start angles 180, 270, 0 and 90. It uses the panel's size at call time, so it
    /// must run after sizing. For a 376×152 card the right arcs start at x 352 and the bottom arcs
    /// at y 128.
    /// </summary>
    private static void RoundPanel(Panel panel) {
        const int diameter = 24; int w = panel.Width, h = panel.Height;
        using (var path = new GraphicsPath()) {
            path.AddArc(0, 0, diameter, diameter, 180, 90);
            path.AddArc(w - diameter, 0, diameter, diameter, 270, 90);
            path.AddArc(w - diameter, h - diameter, diameter, diameter, 0, 90);
            path.AddArc(0, h - diameter, diameter, diameter, 90, 90);
            path.CloseFigure(); panel.Region = new Region(path);
        }
    }

    /// <summary>
    /// Call after changing folder or connection. The headline depends only on whether system\l2.exe
    /// exists under the folder.
    /// </summary>
    private void RefreshSummary() {
        pathLabel.Text = folder;
        state.Text = File.Exists(Path.Combine(folder, "system", "l2.exe")) ? "Возвращайся в Аден" : "Начни своё приключение";
        modeLabel.Text = (network.SelectedIndex == 1 ? "Локальный сервер" : "Подключение через интернет") + "  ·  High Five ×50";
    }

    /// <summary>
    /// Labels get a transparent background so they show whatever their parent draws behind them.
    /// </summary>
    private static void AddLabel(Control parent, string text, int x, int y, int w, int h, float size, FontStyle style, Color color) {
        parent.Controls.Add(new Label { Text = text, Left = x, Top = y, Width = w, Height = h,
            Font = new Font("Segoe UI", size, style), ForeColor = color, BackColor = Color.Transparent });
    }

    /// <summary>
    /// Primary buttons get the accent fill and no border. Others get a dark fill with a 1-pixel
    /// border. When no parent is passed, the button goes on the form itself.
    /// </summary>
    private Button MakeButton(string text, int x, int y, int w, int h, bool primary, Control parent = null) {
        var b = new SoftButton {
            Primary = primary, Text = text, Left = x, Top = y, Width = w, Height = h,
            BackColor = primary ? accent : Color.FromArgb(25, 42, 57), ForeColor = primary ? Color.FromArgb(13, 35, 48) : Color.White,
            FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
        b.FlatAppearance.BorderSize = primary ? 0 : 1;
        b.FlatAppearance.BorderColor = Color.FromArgb(53, 77, 96);
        (parent ?? this).Controls.Add(b);
        return b;
    }

    /// <summary>
    /// Stores the raw path. Startup reads it back with Trim.
    /// </summary>
    private void SaveFolder() { Directory.CreateDirectory(Path.GetDirectoryName(settings)); File.WriteAllText(settings, folder); }

    /// <summary>
    /// Switches the info text to a warm colour. Work resets it to muted at the start of the next
    /// operation.
    /// </summary>
    private void ShowError(Exception e) {
        state.Text = "Не удалось завершить"; info.ForeColor = Color.FromArgb(255, 195, 168);
        // Declining Windows' launch request is not an application failure.
        info.Text = e is System.ComponentModel.Win32Exception refusal && refusal.NativeErrorCode == 1223
            ? "Windows отменила запуск. Нажми «Играть» и подтверди запрос на запуск L2.exe." : e.Message;
    }

    private async Task Work(bool updating) {
        // The busy check runs before anything else, so a second click or a closing request cannot
        // start overlapping work.
        if (busy) return; busy = true;
        // The settings button stays enabled. Pause appears only for updates.
        play.Enabled = update.Enabled = network.Enabled = choose.Enabled = false; pause.Visible = updating;
        cancellation = new CancellationTokenSource();
        // Folder and mode are captured here, so the background work keeps the values that were
        // current at click time.
        string target = folder;
        bool localServer = network.SelectedIndex == 1;
        info.ForeColor = muted;
        try {
            // Saving first also persists a folder given on the command line.
            SaveFolder();
            // Progress callbacks arrive from the thread-pool thread, so they are marshalled to the
            // UI thread with BeginInvoke. A negative percent updates only the text. Other values
            // are clamped, so 140 shows as 100.
            Action<string, int> show = delegate(string message, int percent) { BeginInvoke((Action)delegate { info.Text = message; if (percent >= 0) progress.Value = Math.Max(0, Math.Min(100, percent)); }); };
            var updater = new Updater(target, show, cancellation.Token, localServer);
            state.Text = updating ? "Готовим клиент к игре" : "Запускаем игру";
            // After the await, execution resumes on the UI thread, so the labels below can be set
            // directly.
            await Task.Run(delegate { if (updating) updater.Update(feed); else updater.Launch(); });
            state.Text = updating ? "Всё готово к игре" : "Игра запущена";
            info.Text = updating ? "Файлы проверены. Нажми «Играть», чтобы войти." : "Для ещё одного окна снова нажми «Играть».";
        } catch (OperationCanceledException) {
            state.Text = "Загрузка на паузе"; info.Text = "Нажми «Проверить обновления», чтобы продолжить.";
        } catch (Exception e) { ShowError(e); } finally {
            // Re-enables the inputs and clears cancellation so the pause and closing handlers see
            // that nothing is running.
            busy = false; play.Enabled = update.Enabled = network.Enabled = choose.Enabled = true; pause.Visible = false;
            cancellation.Dispose(); cancellation = null;
        }
    }

    /// <summary>
    /// WinForms and FolderBrowserDialog need a single-threaded apartment.
    /// </summary>
    [STAThread]
    private static void Main(string[] args) {
        string folder = null, feed = "https://dalnetro.example/launcher/highfive/manifest.json";
        // Reads flag/value pairs. The loop condition guarantees a value follows the flag, so a
        // trailing flag with no value is ignored. A repeated flag keeps its last value, and
        // unknown arguments are skipped one by one. For example, "--feed X --folder Y" sets both.
        for (int i = 0; i + 1 < args.Length; i++) { if (args[i] == "--folder") folder = args[++i]; else if (args[i] == "--feed") feed = args[++i]; }
        Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new Launcher(folder, feed));
    }
}
