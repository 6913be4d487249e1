using System;
using System.Windows.Forms;
using ZSAveryBerkelSync.Processor.Helpers;
using ZSAveryBerkelSync.Processor.Model;

namespace ZSAveryBerkelSync.UI
{
    public partial class FConfig : Form
    {
        public FConfig()
        {
            InitializeComponent();
        }

        private void btnFolder_Click(object sender, EventArgs e)
        {
            SelectFolder(edtFicheirosAveryBerkel);        
        }

        /// <summary>
        /// btnOk carries DialogResult.OK, so the form closes once this handler returns, and saving
        /// has to happen here.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            var config = new ConfigIni
            {
                PathFiles = edtFicheirosAveryBerkel.Text,
                PathXDL = edtXDL.Text
            };

            // The box text is passed as it stands, so an empty box gives an empty path.
            ConfigHelper.SaveConfig(config);
        }

        private void FConfig_Load(object sender, EventArgs e)
        {
            // This runs on Load, after InitializeComponent, so the saved values replace whatever
            // the designer set. A null value shows as an empty box.
            var config = ConfigHelper.LoadConfig();

            edtFicheirosAveryBerkel.Text = config.PathFiles;
            edtXDL.Text = config.PathXDL;
        }

        private void btnFolderXDL_Click(object sender, EventArgs e)
        {
            // Cria uma instância do OpenFileDialog
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                // Configura o OpenFileDialog
                openFileDialog.Title = "Selecione um ficheiro para abrir";  // Título do diálogo
                openFileDialog.Filter = "Ficheiros XDL (*.xdl)|*.xdl";  // Filtro para mostrar apenas ficheiros XDL
                // The dialog always opens at C:\, not at the file already shown in edtXDL.
                openFileDialog.InitialDirectory = @"C:\";  // Diretório inicial
                openFileDialog.Multiselect = false;  // Permite múltiplas seleções? (false = não)

                // Exibe o OpenFileDialog e verifica se o usuário confirmou a seleção
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Obtém o caminho do ficheiro selecionado
                    string selectedFilePath = openFileDialog.FileName;

                    // Exibe o caminho do ficheiro na caixa de texto
                    edtXDL.Text = selectedFilePath;
                }
            }
        }

        /// <summary>
        /// Cancelling the dialog leaves the box's current text unchanged.
        /// </summary>
        private void SelectFolder(TextBox textbox)
        {
            // Cria uma instância do FolderBrowserDialog
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                // Configura o FolderBrowserDialog
                folderBrowserDialog.Description = "Seleccione uma pasta";  // Mensagem a exibir no diálogo

                // Exibe o FolderBrowserDialog e verifica se o usuário confirmou a seleção
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    // Obtém o caminho da pasta selecionada
                    string selectedFolderPath = folderBrowserDialog.SelectedPath;

                    // Exibe o caminho da pasta na caixa de texto
                    textbox.Text = selectedFolderPath;
                }
            }
        }


    }
}
