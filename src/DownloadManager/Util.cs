/*
 * Builds and serves a static lookup table of interface strings in ten languages, plus process-wide
 * fields for the current state and the chosen language. Traduction is the only public entry point
 * to the table: on first use it calls InitializeLanguageDictionary, which calls AjouterTraduction
 * once per message key, and each of those calls stores ten entries. Every entry key is the message
 * key, a dash, and the integer value of a Langue member. A lookup tries the selected language,
 * then English, then gives an empty string. The table and both language fields are static, so all
 * callers share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DownloadManager
{
	/// <summary>
	/// All members are static, so the string table and the language choice are shared by every
	/// caller in the process rather than held per instance.
	/// </summary>
	public class Util
	{
		/// <summary>
		/// Fallback language for the second lookup in Traduction. Being static readonly, it stays
		/// English whatever LangueSelectionnee is set to.
		/// </summary>
		public static readonly Langue LANGUE_PAR_DEFAUT = Langue.English;

		/// <summary>
		/// Neither read nor assigned within Util. It holds the default value of Etat until other
		/// code sets it.
		/// </summary>
		public static Etat EtatCourant;

		/// <summary>
		/// Null until the first Traduction call. Keys have the form message key, dash, integer
		/// value of a Langue member. For example, with key Erreur and a Langue whose integer value
		/// is N, the entry is "Erreur-N". The default comparer is used, so matching is exact and
		/// case-sensitive.
		/// </summary>
		private static Dictionary<string, string> m_textesLangue;

		/// <summary>
		/// Read again on each Traduction call, so assigning a new value changes the next lookups
		/// without rebuilding the table. A Langue value with no entries, such as an integer cast to
		/// Langue that is not one of the ten members, simply falls back to English.
		/// </summary>
		public static Langue LangueSelectionnee = Langue.English;

		/// <summary>
		/// Returns the text for a key in LangueSelectionnee, falling back to English and then to an
		/// empty string. An empty or null value in the selected language also falls back to
		/// English. A value found under English is returned as stored, even if it is null or empty.
		/// A null key is concatenated as an empty string, so the lookup becomes "-N" and finds
		/// nothing. Example: with LangueSelectionnee set to Langue.Japonais, Traduction("Erreur")
		/// returns "エラー"; Traduction("Inconnu") matches neither lookup and returns "".
		/// </summary>
		public static string Traduction(string key)
		{
			// The table is built only when it is null or has no entries. If a build stopped
			// partway through with some entries already added, the table is non-empty and is not
			// rebuilt here.
			if (m_textesLangue == null || !m_textesLangue.Any())
			{
				// Replaces the field with a fresh table and fills it. After this call,
				// m_textesLangue is non-null for both lookups below.
				InitializeLanguageDictionary();
			}

			// Shared by both TryGetValue calls. After a failed lookup it is null, which is why the
			// first branch also checks IsNullOrEmpty before returning.
			string valeur;

			// Essaye d'abord de retourner la clé dans la langue courante
			if (m_textesLangue.TryGetValue(key + "-" + ((int)LangueSelectionnee).ToString(), out valeur) && !string.IsNullOrEmpty(valeur))
				return valeur;

			// Sinon, en cas d'échec, essaye de retourner en anglais (langue par défaut)
			if (m_textesLangue.TryGetValue(key + "-" + ((int)LANGUE_PAR_DEFAUT).ToString(), out valeur))
				return valeur;

			// Si rien n'est trouvé, ne retourne rien
			return string.Empty;
		}

		/// <summary>
		/// Adds one message key in all ten languages. The parameters are positional: English,
		/// French, Spanish, German, Chinese, Portuguese, Italian, Korean, Japanese, Russian.
		/// Passing them in a different order silently stores the texts under the wrong languages.
		/// It requires m_textesLangue to be non-null, so it only works after
		/// InitializeLanguageDictionary has created the table.
		/// </summary>
		private static void AjouterTraduction(string a_cle,
											  string a_anglais,
											  string a_francais,
											  string a_espagnol,
											  string a_allemand,
											  string a_chinois,
											  string a_portugais,
											  string a_italien,
											  string a_coreen,
											  string a_japonais,
											  string a_russe)
		{
			// Dictionary.Add throws ArgumentException when a key already exists. Calling this
			// method twice with the same a_cle therefore stops the build at the second call.
			m_textesLangue.Add(a_cle + "-" + ((int)Langue.English).ToString(), a_anglais);
			// The same suffix scheme as Traduction, so each Langue member must have its own
			// integer value. Two members sharing a value would collide here and throw.
			m_textesLangue.Add(a_cle + "-" + ((int)Langue.Francais).ToString(), a_francais);
			m_textesLangue.Add(a_cle + "-" + ((int)Langue.Espagnol).ToString(), a_espagnol);
			m_textesLangue.Add(a_cle + "-" + ((int)Langue.Deutsch).ToString(), a_allemand);
			// Chinese text is stored under Langue.Chinois, the fifth positional argument.
			m_textesLangue.Add(a_cle + "-" + ((int)Langue.Chinois).ToString(), a_chinois);
			m_textesLangue.Add(a_cle + "-" + ((int)Langue.Portuguais).ToString(), a_portugais);
			m_textesLangue.Add(a_cle + "-" + ((int)Langue.Italiano).ToString(), a_italien);
			m_textesLangue.Add(a_cle + "-" + ((int)Langue.Coreen).ToString(), a_coreen);
			m_textesLangue.Add(a_cle + "-" + ((int)Langue.Japonais).ToString(), a_japonais);
			// Russian is the last of the ten entries. A lookup in any Langue outside these ten
			// finds no entry for its own language and uses the English one.
			m_textesLangue.Add(a_cle + "-" + ((int)Langue.Russe).ToString(), a_russe);
		}

		/// <summary>
		/// Creates the table and registers 41 message keys, 410 entries in all. All but two of them
		/// come from literals; ProduitVersion and Logo come from Configurations. Each key is
		/// unique, so no Add call collides.
		/// </summary>
		private static void InitializeLanguageDictionary()
		{
			// Must run before any AjouterTraduction call, because that method writes straight into
			// this field.
			m_textesLangue = new Dictionary<string, string>();

			// Yes/no prompt shown when a partly written file already exists and downloading could
			// resume from it.
			AjouterTraduction("FichierIncomplet",
							  "The file already exists and is incomplete. Do you wish to resume the downloading from that file?",
							  "Le fichier existe déjà et est incomplet. Voulez-vous reprendre le téléchargement à partir de ce fichier ?",
							  "Ya existe el archivo, pero está incompleto. ¿Desea continuar la descarga para ese archivo?",
							  "Die Datei ist bereits vorhanden, jedoch unvollständig. Soll das herunterladen der Datei fortgesetzt werden?",
							  "这个文件已经存在，而且不完整。您希望从那个文件恢复下载吗？",
							  "O arquivo já existe e está incompleto. Você deseja continuar o download do arquivo?",
							  "Il file esiste già ma è incompleto. Riprendere il download di questo file?",
							  "파일이 이미 존재하고 완전하지 않습니다. 해당 파일을 다시 다운로드 하시겠습니까?",
							  "ファイルは存在しますが不完全です。そのファイルからダウンロードを再開しますか？",
							  "Такой файл уже существует. Он загружен не полностью. Продолжить загрузку этого файла?"
							  );

			// Prompt offering a new destination folder when free disk space is insufficient.
			AjouterTraduction("PasAssezEspace",
							  "There isn't enough disk space available. Do you wish to select a new folder?",
							  "Il n’y a pas suffisamment d’espace libre sur le disque. Voulez-vous choisir un nouvel emplacement ?",
							  "No hay suficiente espacio en disco. ¿Desea seleccionar un nuevo directorio?",
							  "Es ist nicht genügend Speicherplatz auf der Festplatte vorhanden. Soll ein anderer Ordner ausgewählt werden?",
							  "没有足够空间可用，您希望选择一个新文件夹吗？",
							   "Não há espaço suficiente em disco. Deseja selecionar uma nova pasta?",
							   "Lo spazio su disco disponibile non è sufficiente. Selezionare un altro percorso?",
							   "충분한 디스크 공간이 없습니다. 새 폴더를 선택하시겠습니까?",
							   "ディスク容量が不足しています。違うフォルダを選択しますか？",
							   "Недостаточно свободного места на диске. Хотите выбрать новую папку?"
							   );

			// Prompt for when no free-space information is available for the target disk, asking
			// whether to continue anyway.
			AjouterTraduction("DisqueReseau",
							  "There is no informations on the available disk space. Do you wish to continue?",
							  "Il n'y a pas d'informations sur l'espace disponible de ce disque. Voulez-vous continuer ?",
							  "No hay información acerca del espacio disponible en disco. ¿Desea continuar?",
							  "Es sind keine Informationen über den verfügbaren Speicherplatz vorhanden. Möchten Sie fortfahren?",
							  "在可用硬盘空间上没有信息，您想继续吗？",
							   "Não há informação sobre o espaço disponível no disco . Deseja continuar?",
							   "Non ci cono informazioni riguardo lo spazio su disco disponibile. Continuare?",
							   "사용 가능한 디스크 공간에 아무런 정보가 없습니다. 계속 하시겠습니까?",
							   "使用可能のディスク容量に情報がありません。そのまま続けますか？",
							   "Отсутствует информация об объеме свободного места на диске. Продолжить?"
							   );

			// Shown when the connection to the server fails.
			AjouterTraduction("PasInternet",
							  "Failed to connect to the server. Please verify your internet connection.",
							  "La connexion au serveur a échoué. Veuillez vérifier votre connexion internet.",
							  "Error al conectar al servidor. Por favor verifique su conexión internet.",
							  "Die Verbindung zum Server ist fehlgeschlagen. Bitte prüfen Sie Ihre Internet Verbindung.",
							  "不可能链接到网络，请验证您的链接。",
							  "A conexão com o servidor falhou. Por favor verifique a sua conexão com a internet.",
							   "Connessione col server non riuscita. Verificare la connessione internet.",
							   "서버 연결에 실패했습니다. 인터넷 연결 상태를 확인하십시오.",
							   "サーバーへの接続が失敗しました。インターネット接続を確認してください。",
							   "Не удалось подключиться к серверу. Пожалуйста, проверьте подключение к интернету."
							   );

			// Shown when the username or password is rejected.
			AjouterTraduction("BadCredentials",
							  "The username and/or password is invalid.",
							  "Le nom d'utilisateur et/ou le mot de passe sont invalides.",
							  "El nombre de usuario y/o la contraseña son inválidos.",
							  "Benutzername und/oder Passwort sind ungültig.",
							  "用户名和（或）密码无效。",
							   "O nome do usuário e/ou a senha estão incorretos",
							   "Il nome utente e/o la password non sono validi.",
							   "사용자 이름 및 / 또는 비밀번호가 올바르지 않습니다.",
							   "ユーザー名およびまたはパスワードが無効です。",
							   "Неправильное имя пользователя и/или пароль."
							   );

			// Shown when the requested file is missing on the server.
			AjouterTraduction("FichierIntrouvable",
							  "The file was not found on the server.",
							  "Impossible de trouver le fichier sur le serveur.",
							  "No se encuentra el archivo en el servidor.",
							  "Die Datei konnte auf dem Server nicht gefunden werden.",
							  "这个文件在服务器上没有被发现。",
							   "O arquivo não foi encontrado no servidor",
							   "Impossibile trovare il file sul server.",
							   "이 파일은 서버에서 찾을 수 없습니다.",
							   "ファイルはサーバーに見つかりませんでした。",
							   "Невозможно найти файл на сервере."
							   );

			// Shown when the chosen folder is in use by another program and cannot receive the
			// download.
			AjouterTraduction("DossierUtilise",
							  "Impossible to download in the specified folder, it is used by another program.",
							  "Impossible de télécharger dans l'endroit spécifié, il est utilisé par un autre programme.",
							  "Es imposible descargar en la dirección especificada, porque se utiliza para otro programa.",
							  "Die heruntergeladene Datei kann nicht in dem angegebenen Ordner gespeichert werden, da er von einem anderen Programm verwendet wird.",
							  "无法下载到特定文件夹，它被另外的应用程序使用。",
							   "Impossível de fazer o download na pasta especificada, pois está sendo usado por outro programa.",
							   "Non è possibile scaricare nella cartella selezionata, è utilizzata da un altro programma.",
							   "지정된 폴더에서 다운로드가 불가능합니다. 다른 프로그램이 사용 중입니다.",
							   "他のプログラムに使用されてるため、指定のフォルダーにダウウンロードする事ができません。",
							   "Невозможно скачать в указанную папку. Она используется другой программой."
							   );

			// Shown when the server address is empty.
			AjouterTraduction("EmptyURL",
							  "The URL for the server is empty.",
							  "L'URL donné vers le serveur est vide.",
							  "El URL proporcionado hacia el servidor está vacío.",
							  "Die URL für den Server ist leer.",
							  "服务器的URL是空的。",
							   "A URL está vazia para o servidor.",
							   "L'URL del server è vuoto.",
							   "서버에 대한 URL이 비어 있습니다.",
							   "このサーバーのURLが空です。",
							   "Отсутствует URL-адрес сервера."
							   );

			// Shown when the received data is shorter than the full file.
			AjouterTraduction("TelechargementIncomplet",
							  "The file wasn't completely downloaded from the server.",
							  "Le fichier n'a pas été complètement téléchargé du serveur.",
							  "El archivo no se ha descargado completamente del servidor.",
							  "Die Datei wurde nicht vollständig heruntergeladen.",
							  "文件没能从服务器上完全被下载下来。",
							   "O arquivo não foi completamente baixado do servidor.",
							   "Il file non è stato completamente scaricato dal server.",
							   "이 파일은 서버에서 완전히 다운로드 되지 않았습니다.",
							   "ファイルはサーバーから完全にダウンロードされてません。",
							   "Файл с сервера загружен не полностью."
							   );

			// Warning that the space left after downloading may not hold the unpacked content,
			// offering another folder.
			AjouterTraduction("RisquePasEspace",
							  "The remaining space available on the disk might not be enough for the unzipped folder. Do you wish to select another folder?",
							  "Il risque de ne pas y avoir assez d’espace sur le disque pour le fichier décompressé. Voulez-vous choisir un autre emplacement ?",
							  "El espacio disponible remanente en el disco parece ser insuficiente para el archivo comprimido. ¿Desea seleccionar otro directorio?",
							  "Der freie Speicherplatz auf der Festplatte könnte für den entpackten Ordner nicht ausreichend sein. Soll ein anderer Ordner gewählt werden?",
							  "硬盘上的剩余可用空间对要解压的文件夹可能不够，您想选择另外一个文件夹吗？",
							   "O espaço remanescente disponível no disco pode não ser suficiente para descompactar a pasta. Você deseja selecionar outra pasta?",
							   "Lo spazio disponibile rimanente su disco potrebbe non essere sufficiente per i files decompressi. Selezionare un'altra cartella?",
							   "디스크에 사용가능한 남은 공간이 압축을 푸는 폴더에 충분하지 않을 수 있습니다. 다른 폴더를 선택하시겠습니까?",
							   "解凍されたフォルダーには残りのディスク容量が不足しています。違うフォルダーを選択しますか？",
							   "Оставшегося свободного места на диске может быть недостаточно для распакованной папки. Хотите выбрать другую папку?"
							   );

			// Generic failure text for unpacking.
			AjouterTraduction("DecompressionIncomplete",
							  "The unzipping could not be completed successfully.",
							  "La décompression n'a pu être complétée.",
							  "No se pudo completar la descompresión.",
							  "Entpacken konnte nicht vollständig abgeschlossen werden.",
							  "解压无法被成功完成。",
							   "A descompactação não foi completada com sucesso.",
							   "La decompressione è fallita.",
							   "압축 풀기가 성공적으로 완료될 수 없습니다.",
							   "ファイルの解凍は不完全に終了しました。",
							   "Не удалось успешно завершить распаковку."
							   );

			// Unpacking failure where the expected executable was not found afterwards.
			AjouterTraduction("ManqueExe",
							  "The unzipping wasn't completed successfully. (The executable was not found.)",
							  "Le fichier n'a pas été décompressé au complet. (L'exécutable n'a pas été trouvé.)",
							  "No se pudo completar la descompresión. (No se encuentra el archivo ejecutable.)",
							  "Entpacken wurde nicht vollständig abgeschlossen. Eine ausführbare Datei wurde nicht gefunden.",
							  "解压没能成功被完成，可执行文件没有被发现。",
							   "A descompactação não foi completada com sucesso. O arquivo executável não foi encontrado.",
							   "La decompressione non è stata completata. (Il file eseguibile non è stato trovato.)",
							   "압축 풀기가 성공적으로 완료되지 않았습니다. 실행 파일을 찾을 수 없습니다.",
							   "ファイルの解凍は不完全に終了しました。実行可能ファイルが見つかりません。",
							   "Не удалось успешно завершить распаковку. Исполняемый файл не найден."
							   );

			// Confirmation prompt before stopping a running download.
			AjouterTraduction("AnnulerTelechargement",
							  "Do you really want to stop the download?",
							  "Voulez-vous vraiment arrêter le téléchargement ?",
							  "¿Está seguro de detener la descarga?",
							  "Soll der Download wirklich abgebrochen werden?",
							  "您真想停止下载吗？",
							   "Você realmente deseja parar o download?",
							   "Interrompere il download?",
							   "정말로 다운로드를 중지 하시겠습니까?",
							   "ダウンロードを停止しますか？",
							   "Вы действительно хотите остановить загрузку?"
							   );

			// Button label. Lookups match the whole key, so this entry and TelechargerInstaller
			// never interfere despite the shared prefix.
			AjouterTraduction("Telecharger",
							  "Download",
							  "Télécharger",
							  "Descargar",
							  "Download",
							  "下载",
							   "Download",
							   "Scaricare",
							   "다운로드",
							   "ダウンロード",
							   "Скачать"
							   );

			// Label for the combined download-then-install action.
			AjouterTraduction("TelechargerInstaller",
							  "Download and Install",
							  "Télécharger et installer",
							  "Descargar e instalar",
							  "Download und Installation",
							  "下载并安装",
							   "Download e instalação",
							   "Scaricare e installare",
							   "다운로드 및 설치",
							   "ダウンロードとインストール",
							   "Скачать и установить"
							   );

			// The key suggests stopping, but every stored text is a pause label, and that text is
			// what callers receive.
			AjouterTraduction("Arreter",
							  "Pause",
							  "Pause",
							  "Pausa",
							  "Pause",
							  "暂停",
							   "Pausa",
							   "Pausa",
							   "일시정지",
							   "一時停止",
							   "Пауза"
							   );

			// Progress text while unpacking.
			AjouterTraduction("Decompresser",
							  "Currently Unzipping...",
							  "Décompression du fichier en cours...",
							  "Descompresión de archivo…",
							  "Entpacken der Datei…",
							  "现在在解压中...",
							   "Descompactação em andamento...",
							   "Decompressione in corso…",
							   "압축 푸는 중...",
							   "解凍中。。。",
							   "Идет распаковка..."
							   );

			// Progress text while downloading; a separate key from Telecharger, which holds the
			// button label.
			AjouterTraduction("Telechargement",
							  "Currently Downloading...",
							  "Téléchargement en cours...",
							  "Descargando…",
							  "Herunterladen…",
							  "现在在下载中...",
							   "Download em andamento...",
							   "Download in corso…",
							   "다운로드 중...",
							   "ダウンロード中。。。",
							   "Идет загрузка..."
							   );

			// Status text after a download has been interrupted.
			AjouterTraduction("Interrompu",
							  "Download Interrupted.",
							  "Téléchargement interrompu.",
							  "Descarga interrumpida.",
							  "Download unterbrochen.",
							  "下载被中断。",
							   "Download interrompido.",
							   "Download interrotto.",
							   "다운로드 중단됨.",
							   "ダウンロードが中断されました。",
							   "Загрузка прервана."
							   );

			// Status text before a download starts.
			AjouterTraduction("EnAttente",
							  "Waiting to start downloading.",
							  "En attente de démarrer le téléchargement.",
							  "En espera para iniciar descarga.",
							  "Download wird gleich gestartet.",
							  "等待以开始下载。",
							   "Aguardando o download começar.",
							   "In attesa di iniziare il download.",
							   "다운로드 시작을 기다리는 중.",
							   "ダウンロードの開始を待機中",
							   "Ожидание начала загрузки."
							   );

			// Values come from Configurations rather than literals. If the selected language's
			// value is null or empty, Traduction falls back to Produit_Version_En. If that is null
			// too, Traduction returns null, because the second lookup returns whatever is stored.
			AjouterTraduction("ProduitVersion",
							  Configurations.Produit_Version_En,
							  Configurations.Produit_Version_Fr,
							  Configurations.Produit_Version_Es,
							  Configurations.Produit_Version_Al,
							  Configurations.Produit_Version_Ch,
							  Configurations.Produit_Version_Po,
							  Configurations.Produit_Version_It,
							  Configurations.Produit_Version_Co,
							  Configurations.Produit_Version_Ja,
							  Configurations.Produit_Version_Ru
							  );

			// Title text for error messages.
			AjouterTraduction("Erreur",
							  "Error",
							  "Erreur",
							  "Error",
							  "Fehler",
							  "错误",
							   "Erro",
							   "Errore",
							   "에러",
							   "エラー",
							   "Ошибка"
							   );

			// Title text for warnings.
			AjouterTraduction("Attention",
							  "Warning",
							  "Attention",
							  "Advertencia",
							  "Warnung",
							  "警告",
							   "Aviso",
							   "Avviso",
							   "경고",
							   "注意",
							   "Предупреждение"
							   );

			// Label for resuming a paused download.
			AjouterTraduction("Reprendre",
							  "Resume",
							  "Reprendre",
							  "Reanudar",
							  "Fortsetzen",
							  "恢复",
							   "Resumir",
							   "Riprendere",
							   "재개",
							   "再開",
							   "Возобновить"
							   );

			// Label for the option to install once the download ends.
			AjouterTraduction("Installer",
							  "Install after the download",
							  "Installer après le téléchargement",
							  "Instalar después de la descarga",
							  "Nach dem Download installieren",
							  "下载后安装",
							   "Instalar depois do download",
							   "Installare dopo il download",
							   "다운로드 후 설치",
							   "ダウンロード後にインストール",
							   "Установить после загрузки"
							   );

			// Two-letter labels, one per language, in the same positional order as the other
			// calls. Traduction("AbbreviationLangue") yields the label for the current
			// LangueSelectionnee.
			AjouterTraduction("AbbreviationLangue",
							  "EN",
							  "FR",
							  "ES",
							  "AL",
							  "CH",
							  "PO",
							  "IT",
							  "CO",
							  "JA",
							  "RU"
							  );

			// Per-language values taken from Configurations, so each language can have its own
			// logo value. The same empty and null fallback rules as ProduitVersion apply.
			AjouterTraduction("Logo",
							  Configurations.LogoEn,
							  Configurations.LogoFr,
							  Configurations.LogoEs,
							  Configurations.LogoAl,
							  Configurations.LogoCh,
							  Configurations.LogoPo,
							  Configurations.LogoIt,
							  Configurations.LogoCo,
							  Configurations.LogoJa,
							  Configurations.LogoRu
							  );

			// Prompt text for choosing the download server.
			AjouterTraduction("ChoixServer",
							  "Choose a location to download from...",
							  "Choisissez un serveur de téléchargement...",
							  "Seleccione un servidor para descargar…",
							  "Downloadserver auswählen...",
							  "选择下载服务器…",
							   "Escolha o local para fazer o download...",
							   "Scegliere il server per il download…",
							   "다운로드 할 수 있는 위치를 선택합니다…",
							   "どのサーバーからダウウンロードするかを選択してください。",
							   "Выберите сервер загрузки..."
							   );

			// Confirmation prompt before deleting downloaded files.
			AjouterTraduction("ConfirmeDelete",
							  "Do you want to delete the downloaded files?",
							  "Voulez-vous supprimer les fichiers téléchargés ?",
							  "¿Desea borrar los archivos descargados?",
							  "Sollen die Downloaddateien gelöscht werden?",
							  "您想删除已下载文件吗？",
							   "Você deseja deletar os arquivos baixados?",
							   "Eliminare i files scaricati?",
							   "다운로드한 파일을 삭제하시겠습니가?",
							   "ダウンロードされたファイルを削除しますか？",
							   "Хотите удалить загруженные файлы?"
							   );

			// Status text after installation finishes.
			AjouterTraduction("InstallationTerminee",
							  "Install completed.",
							  "Installation terminée.",
							  "Se ha completado la instalación.",
							  "Installation abgeschlossen.",
							  "安装完成。",
							   "Instalação completa.",
							   "Installazione completata.",
							   "설치 완료됨.",
							   "インストール完了。",
							   "Установка завершена."
							   );

			// Shown when the chosen folder cannot be written for lack of permissions.
			AjouterTraduction("ManquePermission",
							  "You don't have the required permissions to download at this location, please select another folder.",
							  "Vous n'avez pas les permissions requises pour télécharger à cet emplacement, veuillez choisir un autre dossier.",
							  "Usted no tiene acceso para descargar en este directorio, por favor cambie de directorio.",
							  "Die erforderlichen Zugriffsrechte zum Herunterladen in diesen Ordner sind nicht vorhanden. Bitte wählen Sie einen anderen.",
							  "您没有权限下载到这个位置，请选择另外一个文件夹。",
							   "Você não tem permissão para fazer o download nesse local, por favor selecione outra pasta.",
							   "Non si possiedono i diritti necessari per scaricare in questo percorso, scegliere un'altra cartella.",
							   "이 위치에서 다운로드 하는데 필요한 권한이 없습니다. 다른 폴더를 선택하십시오. ",
							   "このフォルダーへダウンロードするための権限が不足しています。違うフォルダーを選択してください。",
							   "У Вас нет необходимых разрешений для загрузки с данного места. Пожалуйста, выберите другую папку."
							   );

			// The colon is part of the key, so callers must pass "Username:" exactly, colon
			// included. "Username" without it finds nothing and returns an empty string.
			AjouterTraduction("Username:",
							  "Username:",
							  "Nom d'utilisateur:",
							  "Nombre de usuario:",
							  "Benutzername:",
							  "用户名：",
							   "Nome do usuário:",
							   "Nome utente:",
							   "사용자 이름:",
							   "ユーザー名：",
							   "Имя пользователя:"
							   );

			// As with Username:, the colon belongs to the key and lookups are case-sensitive.
			AjouterTraduction("Password:",
							  "Password:",
							  "Mot de Passe:",
							  "Contraseña:",
							  "Passwort:",
							  "密码：",
							   "Senha:",
							   "Password:",
							   "비밀번호:",
							   "パスワード：",
							   "Пароль:"
							   );

			// Label for the login action.
			AjouterTraduction("Login",
							  "Login",
							  "Connection",
							  "Conexión",
							  "Login",
							  "登录",
							   "Login",
							   "Connessione",
							   "로그인",
							   "ログイン",
							   "Вход"
							   );

			// Prompt asking whether to retry after unpacking failed.
			AjouterTraduction("DecompressionTryAgain",
							  "An error occurred while unpacking the file. Would you like to try again?",
							  "Une erreur est survenue lors de la décompression, voulez-vous réessayer?",
							  "Ocurrió un error al descomprimir el archivo. ¿Desea intentar de nuevo?",
							  "Während des Einpackens ist ein Fehler aufgetreten. Möchten Sie erneut versuchen?",
							  "在解压文件过程中发生错误。您想再试一次吗？",
							   "Aconteceu um erro durante a descompactação do arquivo. Você deseja tentar novamente?",
							   "Si è verificato un errore durante la decompressione del file. Riprovare?",
							   "파일을 푸는 동안 오류가 발생했습니다. 다시 시도하시겠습니까?",
							   "ファイルのアンパック中にエラーが発生しました。もう一度試してみますか？",
							   "Произошла ошибка при распаковке файла. Хотите попробовать снова?"
							   );

			// Values are returned as stored, so the trailing spaces in some of these strings reach
			// the caller unchanged.
			AjouterTraduction("ZipTelechargerIntrouvable",
							  "Cannot find the downloaded file. ",
							  "Le fichier téléchargé est introuvable.",
							  "No se encuentra el archivo descargado.",
							  "Die heruntergeladene Datei konnte nicht gefunden werden. ",
							  "无法找到已下载文件。",
							   "Não é possivel encontrar o arquivo baixado.",
							   "Impossibile trovare il file scaricato.",
							   "다운로드한 파일을 찾을 수 없습니다. ",
							   "ダウンロードされたファイルが見つかりません。",
							   "Не удается найти загруженный файл."
							   );

			// Shown when the tool has expired and a newer version must be downloaded.
			AjouterTraduction("OutilDesuet",
							  "The tool has expired, please download the new version.",
							  "L'outil a expiré, veuillez télécharger la nouvelle version.",
							  "La herramienta ha expirado. Por favor descargue la nueva versión.",
							  "Das Tool ist abgelaufen. Laden Sie bitte die neue Version herunter. ",
							  "工具已经过期，请下载新版本。",
							   "A ferramenta expirou, por favor faça o download da nova versão.",
							   "Lo strumento è scaduto, scaricare la nuova versione.",
							   "도구가 만료되었습니다, 새 버전을 다운로드 하십시오. ",
							   "ツールの期限が切れました。最新のバージョンをダウンロードしてください。",
							   "Истек срок действия инструмента. Пожалуйста, загрузите новую версию."
							   );

			// Region labels for the server choice use the DownloadManager_ prefix in their keys,
			// and callers must include that prefix.
			AjouterTraduction("DownloadManager_ServeurAmerique",
							  "Americas",
							  "Amériques",
							  "América",
							  "Amerika",
							  "美洲",
							   "Américas",
							   "America",
							   "미주",
							   "アメリカ",
							   "Америка"
							   );

			// Label for the European server choice. Several languages share the same text; each
			// one is still stored under its own language entry.
			AjouterTraduction("DownloadManager_ServeurEurope",
							  "Europe",
							  "Europe",
							  "Europa",
							  "Europa",
							  "欧洲",
							   "Europa",
							   "Europa",
							   "유럽",
							   "ヨーロッパ",
							   "Европа"
							   );

			// Label for the Asian server choice.
			AjouterTraduction("DownloadManager_ServeurAsie",
							  "Asia",
							  "Asie",
							  "Asia",
							  "Asien",
							  "亚洲",
							   "Ásia",
							   "Asia",
							   "아시아",
							   "アジア",
							   "Азия"
							   );

			// Tooltip text for the next step. This is the last entry added, so the table is
			// complete only once this call returns.
			AjouterTraduction("DownloadManager_NextToolTip",
							  "Next",
							  "Suivant",
							  "Continuar",
							  "Weiter",
							  "下一步",
							   "Próximo",
							   "Continuare",
							   "다음",
							   "次",
							   "Далее"
							   );
		}
	}
}
