using System;
using System.Runtime.InteropServices;

namespace beltavia.Common.Interop {
    /// <summary>
    /// Класс для доступа к информации о версии
    /// exe и dll файлов
    /// </summary>
    public class NativeVesrionInfo {
        #region Defines internal
        /// <summary>
        /// Информация о версии файла
        /// </summary>
        protected byte[] m_bBuffer;
        /// <summary>
        /// Имя файла
        /// </summary>
        protected string m_sExeFileName;
        #endregion

        #region Methods import
        /// <summary>
        /// Win32 version-resource APIs. The VerQueryValue overloads are declared here for derived
        /// classes; this class itself only reads the raw block.
        /// </summary>
        [DllImport("version.dll")]
        protected static extern bool GetFileVersionInfo(
              String sFileName,
              Int32 handle,
              Int32 size,
              byte[] infoBuffer
        );

        [DllImport("version.dll")]
        protected static extern Int32 GetFileVersionInfoSize(
              String sFileName,
              out Int32 handle
        );

        [DllImport("version.dll")]
        protected static extern bool VerQueryValue(
              byte[] pBlock,
              String pSubBlock,
              out String pValue,
              out UInt32 len
        );

        [DllImport("version.dll")]
        protected unsafe static extern bool VerQueryValue(
              byte[] pBlock,
              String pSubBlock,
              out Int16 * pValue,
              out UInt32 len
        );
        #endregion

        /// <param name="v_sExeFileName">Имя исполняемого exe или dll файла, для которого необходимо получить информацию</param>
        public NativeVesrionInfo(string v_sExeFileName) {
            m_sExeFileName = v_sExeFileName;
            Int32 iZeroHandle;
            Int32 iVerSize;
            // Configure the Interop call.
            iVerSize = GetFileVersionInfoSize(m_sExeFileName, out iZeroHandle);

            // No version info produced.
            if (iVerSize == 0) {
                return;
            }
            // Allocate space to recieve the version info.
            m_bBuffer = new byte[iVerSize];

            // Read the version info. Throw an exception on failure.
            if (!GetFileVersionInfo(m_sExeFileName, iZeroHandle, iVerSize, m_bBuffer)) {
                throw new Exception("Failed to query file version information (1)\nfor\"" + m_sExeFileName + "\".");
            }
        }

        public bool VersionInfoPresents {
            get {
                return m_bBuffer != null;
            }
        }
    }
}
