/*
 * Reads and writes a small XML settings file held in memory as an XmlDocument. CreateNewFile or
 * LoadFile has to run first: each sets the file path and the ready flag that every read and write
 * checks. Values are found by walking down a path of element names (Level1 must equal the root
 * name, then up to four more levels), with NumberLevels giving the depth. GetNode finds the first
 * matching element at each level for the Get routines. InsertStringValue repeats that walk and
 * then adds or updates the target element. SaveFile writes the whole document back to the
 * remembered path, and ParseXML rewrites a file's text before it is loaded.
 */
using System;

using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace EVBERA
{
    public class CXML
    {
        /// <summary>
        /// The in-memory document every routine works on. It is replaced by a new XmlDocument on
        /// each CreateNewFile or LoadFile call.
        /// </summary>
        private XmlDocument XMLDoc;
        /// <summary>
        /// Output format used by SaveFile. It is built once in the constructor and never changed
        /// afterwards.
        /// </summary>
        private XmlWriterSettings WriterSettings;
        /// <summary>
        /// Path that SaveFile writes to. CreateNewFile and LoadFile set it, so SaveFile always
        /// writes back to the last file created or loaded.
        /// </summary>
        private string  XMLFilename;
        /// <summary>
        /// Guard flag checked by every Get, Update and Insert routine and by SaveFile. It is true
        /// only after CreateNewFile has built a root node or LoadFile has read a document with a
        /// named root element.
        /// </summary>
        private bool    XMLDocInit;

        /// <summary>
        /// Names for the NumberLevels parameter: eChild2 is a value two levels below the root.
        /// </summary>
        public static class XMLLevel
        {
            /// <summary>
            /// Example: GetStringValue(XMLLevel.eChild2, "Speed", "Config", "Motor") reads the text
            /// of Config/Motor/Speed. Config must be the root, Motor a child of the root, and Speed
            /// a child of Motor.
            /// </summary>
            public const int eChild2 = 2;
        }

        #region Constructor

        /// <summary>
        /// Starts with no document and no file, so every routine returns its empty or default
        /// result until CreateNewFile or LoadFile succeeds.
        /// </summary>
        public CXML()
        {
            XMLDoc              = null;
            WriterSettings      = new XmlWriterSettings();
            if (WriterSettings != null)
            {
                WriterSettings.Encoding = Encoding.UTF8;
                WriterSettings.Indent   = true;
                WriterSettings.IndentChars = "    ";
                // Each attribute goes on its own indented line, and the XML declaration is kept at
                // the top of saved files.
                WriterSettings.NewLineOnAttributes = true ;
                WriterSettings.OmitXmlDeclaration  = false ;
            }
        
            XMLFilename        = null;
            XMLDocInit         = false;
        }
        #endregion


        #region File I/O
        /// <summary>
        /// Builds a fresh in-memory document made of an XML declaration, a fixed comment and an
        /// empty root element named RootNodeName. Any file already at Filename is deleted straight
        /// away. The new document reaches disk only when SaveFile is called. Returns true only when
        /// the root node was appended.
        /// </summary>
        public bool CreateNewFile(string Filename, string RootNodeName)
        {
            bool    Res     = false;

            // Cleared first, so a failed call leaves the object unusable rather than pointing at a
            // stale document.
            XMLDocInit      = false;

            // An empty filename or root name returns false without touching the disk or the
            // current document.
            if ((Filename.Length > 0) && (RootNodeName.Length > 0))
            {
                // *** Delete existing file ***
                if (File.Exists(Filename))
                    File.Delete(Filename);

                // *** Remove any existing nodes ***
                if (XMLDoc != null)
                    XMLDoc.RemoveAll();

                // *** Create XML document, store filename ***
                XMLDoc          = new XmlDocument();
                // The filename is stored before the document is built, so SaveFile later writes to
                // this path.
                if (XMLDoc != null)
                {   
                    XMLFilename     = Filename;

                    // *** Create prolog of XML document ***
                    XmlDeclaration  xmldecl = XMLDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

                    // The declaration must be the first child; XmlDocument only accepts it ahead
                    // of the root element.
                    if (xmldecl != null)
                    {
                        // Append order decides file order: declaration, then comment, then root
                        // element.
                        XMLDoc.AppendChild(xmldecl);

                        // *** Add comment line ***
                        XmlComment  comment     = XMLDoc.CreateComment("XML validator: https://www.w3schools.com/xml/xml_validator.asp");
                    
                        // The comment is appended before the root, so it appears above the root
                        // element in the saved file.
                        if (comment != null)
                        {   XMLDoc.AppendChild(comment);
                            
                            // *** Create root node ***
                            XmlNode RootNode    = XMLDoc.CreateNode(XmlNodeType.Element, RootNodeName, null);
                            // The flag is set before the root is appended, so it stays true even
                            // if the append result is null; Res is true only when the append
                            // succeeded.
                            if (RootNode != null)
                            {
                                XMLDocInit          = true;

                                // *** Append root node ***
                                if (XMLDoc.AppendChild(RootNode) != null)
                                    Res = true;
                            }
                        }
                    }
                }
            }

            // True only when every step up to appending the root succeeded.
            return Res; 
        }
        
        /// <summary>
        /// Replaces the current document with the contents of an existing file. Returns false when
        /// the name is empty or the file does not exist. Exceptions thrown by XmlDocument.Load are
        /// not caught here and reach the caller.
        /// </summary>
        public bool LoadFile(string Filename)
        {
            bool Res = false;

            // Cleared before loading, so a missing file or failed load leaves every Get, Insert
            // and Save call returning its default.
            XMLDocInit  = false;

            // File.Exists is checked before any state changes, so a bad path leaves XMLDoc and
            // XMLFilename as they were, apart from the cleared flag.
            if ((Filename.Length > 0) && File.Exists(Filename))
            {
                if (XMLDoc != null)
                    XMLDoc.RemoveAll();

                XMLDoc     = new XmlDocument();
                if (XMLDoc != null)
                {   
                    // The filename is stored before the load runs. If the load throws, SaveFile is
                    // still blocked because XMLDocInit stays false.
                    XMLFilename = Filename;
                    using XmlReader XMLReader = XmlReader.Create(Filename);

                    if (XMLReader != null)
                    {
                        // Parses the whole file into memory; all later Get and Insert calls work
                        // on this copy, not on the file.
                        XMLDoc.Load(XMLReader);

                        // *** Is the file loaded? ***
                        if (XMLDoc.DocumentElement.Name.Length > 0)
                        {   
                            // A loaded document with a named root element counts as ready.
                            XMLDocInit = true;
                            Res = true;
                        }

                        // The reader is closed here and disposed again by the using declaration
                        // when the method ends.
                        XMLReader.Close();
                        XMLReader.Dispose();
                    }
                }
            }

            return Res; 
        }
        
        /// <summary>
        /// Writes the whole in-memory document to XMLFilename. It runs only after a successful
        /// CreateNewFile or LoadFile. Returns false on any exception.
        /// </summary>
        public bool SaveFile()
        {
            bool Res        = false;

            // Without an initialised document there is nothing to save, and the existing file is
            // left alone.
            if ((XMLDoc != null) && (WriterSettings != null) && XMLDocInit)
            {
                try
                {
                    using XmlWriter XMLWriter     = XmlWriter.Create(XMLFilename, WriterSettings);

                    if (XMLWriter != null)
                    {
                        // Writes with WriterSettings: UTF-8, four-space indent and attributes on
                        // separate lines.
                        XMLDoc.Save(XMLWriter);
                        XMLWriter.Close();
                        XMLWriter.Dispose();

                        // *** Read the file back and write it again with the default framework settings ***
                        var readText = File.ReadAllText(XMLFilename);
                        // File.ReadAllText drops the byte order mark that the UTF-8 XmlWriter
                        // wrote, and WriteAllText without an encoding writes UTF-8 with no mark.
                        // The net effect is the same text with no byte order mark.
                        File.WriteAllText(XMLFilename, readText);

                        Res         = true;
                    }
                }
                catch (Exception ex)
                {   
                    // The exception is discarded; callers learn of the failure only through the
                    // false result.
                    ex.ToString();
                }
            }

            return Res; 
        }

        /// <summary>
        /// Rewrites a file in place before it is loaded. The file is moved to Filename + ".tmp",
        /// read with Encoding.Default, and, when ReplaceBackSlash is true, every '\' becomes '/'.
        /// It is then written back under the original name as UTF-8 and the temp copy is deleted.
        /// Example: a line holding C:\Data\a.bin comes back as C:/Data/a.bin. Returns false when
        /// the file is missing or any step throws.
        /// </summary>
        public bool ParseXML(string Filename, bool ReplaceBackSlash)
        {
            bool Res = false;

            try
            {
                // *** Read file and see if there are '\' characters, if so, replace and write again ***
                string FilenameTemp = Filename + ".tmp";

                // A leftover temp file from an earlier failed run would make File.Move throw. It is
                // put back when it holds the only copy, otherwise it is removed first.
                if (File.Exists(FilenameTemp) && !File.Exists(Filename))
                    File.Move(FilenameTemp, Filename);
                // If a run throws after the move but before the write, the text survives only in
                // the .tmp file. The check above moves it back on the next call.
                if (File.Exists(FilenameTemp))
                    File.Delete(FilenameTemp);

                if (File.Exists(Filename))
                {
                    // Moved rather than copied, so from here until the write finishes the only
                    // copy of the content is the temp file.
                    File.Move(Filename, FilenameTemp);
                    // The text is decoded with Encoding.Default but written back as UTF-8, so
                    // characters outside ASCII keep their meaning only if Encoding.Default matches
                    // the file's real encoding.
                    string readText = File.ReadAllText(FilenameTemp, Encoding.Default);
                    if (ReplaceBackSlash)
                        readText = readText.Replace('\\', '/');
                    // Encoding.UTF8 writes a byte order mark at the start of the rewritten file.
                    File.WriteAllText(Filename, readText, Encoding.UTF8);
                    if (File.Exists(FilenameTemp))
                        File.Delete(FilenameTemp);
                    // True means the file now exists under Filename again with the rewritten text.
                    Res = true;
                }
            }
            catch (Exception ex)
            {   if (ex != null)
                    ex.ToString();
            }

            return Res;
        }
        #endregion


        #region "GET" routines
        /// <summary>
        /// Returns the InnerText of the element found by GetNode, which joins the text of the
        /// element and all its descendants. A missing element, NumberLevels of 0 or less, or no
        /// loaded document all give "", so an empty value and a missing one look the same to the
        /// caller.
        /// </summary>
        public string GetStringValue(
            int     NumberLevels,
            string  Object,
            String  Level1,
            string  Level2 = "",
            string  Level3 = "",
            string  Level4 = "",
            string  Level5 = "")
        {   if ((XMLDoc != null) && XMLDocInit)
            {   
                if (NumberLevels > 0)
                {   XmlNode Node     = GetNode(NumberLevels, Object, Level1, Level2, Level3, Level4, Level5);
                    // GetNode returns null whenever any level of the path does not match.
                    if (Node != null)
                        return Node.InnerText;
                    else
                        return "";
                }
                else return "";
            }
            else        // No XMLDoc or it's not initialized
                return "";
        }

        /// <summary>
        /// Maps the element text to its index in Enums by exact, case-sensitive comparison. Only
        /// the first ArrayLength entries are checked, and the first match wins. Example: Enums
        /// {"Off", "On", "Auto"} with text "On" gives 1. Empty or missing text, or text matching no
        /// entry, returns defaultvalue.
        /// </summary>
        public int GetEnumValue(
            int     NumberLevels,
            string  Object,
            string[]
                    Enums,
            int     ArrayLength,
            int     defaultvalue,
            String  Level1, 
            string  Level2 = "",
            string  Level3 = "",
            string  Level4 = "",
            string  Level5 = "")
        {   int Res     = defaultvalue;

            if ((XMLDoc != null) && XMLDocInit)
            {
                if (NumberLevels > 0)
                {   string      TempStr     = GetStringValue(NumberLevels, Object, Level1, Level2, Level3, Level4, Level5);

                    // Empty text skips the search; the do-while below would otherwise compare
                    // against Enums[0] before checking the count.
                    if (TempStr.Length > 0)
                        {
                        int     Count       = 0;
                        bool    Found       = false;

                        // Res is overwritten only on a match, so an unmatched value keeps
                        // defaultvalue.
                        do
                        {   if (TempStr == Enums[Count])
                            {
                                Found   = true;
                                Res     = Count;
                            }

                            Count++;
                        }
                        while ((Found == false) && (Count < ArrayLength));
                    }
                }
            }

            return Res;
        }

               
        /// <summary>
        /// Reads the element as a flag. "true" or "yes" in any letter case, or exactly "1", gives
        /// true. Any other non-empty text, such as "0" or "no", gives false. Empty or missing text
        /// returns defaultvalue. InsertBoolValue writes "true" or "false", which read back here
        /// correctly.
        /// </summary>
        public bool GetBoolValue(
            int     NumberLevels,
            string  Object,
            bool    defaultvalue,
            String  Level1, 
            string  Level2 = "",
            string  Level3 = "",
            string  Level4 = "",
            string  Level5 = "")
        {   bool Res     = defaultvalue;

            if ((XMLDoc != null) && XMLDocInit)
            {
                if (NumberLevels > 0)
                {   string      TempStr     = GetStringValue(NumberLevels, Object, Level1, Level2, Level3, Level4, Level5);

                    // ToUpper uses the current culture, so the "TRUE" and "YES" comparisons depend
                    // on culture casing rules.
                    if (TempStr.Length > 0)
                    {   if ((TempStr.ToUpper() == "TRUE") || (TempStr.ToUpper() == "YES") || (TempStr == ("1")))
                            Res     = true;
                        else
                            Res     = false;
                    }
                }
            }

            return Res;
        }

        /// <summary>
        /// Converts the element text with Convert.ToInt32. Empty or missing text returns
        /// defaultvalue. Text that is not a number, or does not fit in 32 bits, throws from Convert
        /// and is not caught here.
        /// </summary>
        public int GetIntValue(
            int     NumberLevels,
            string  Object,
            int     defaultvalue,
            String  Level1, 
            string  Level2 = "",
            string  Level3 = "",
            string  Level4 = "",
            string  Level5 = "")
        {   int Res     = defaultvalue;

            if ((XMLDoc != null) && XMLDocInit)
            {
                if (NumberLevels > 0)
                {   string      TempStr     = GetStringValue(NumberLevels, Object, Level1, Level2, Level3, Level4, Level5);

                    // Leading and trailing white space is accepted by Convert.ToInt32, so " 42 "
                    // gives 42.
                    if (TempStr.Length > 0)
                        Res = Convert.ToInt32(TempStr);
                }
            }

            return Res;
        }

        /// <summary>
        /// Same as GetIntValue but parses a 64-bit value with Convert.ToInt64. Empty or missing
        /// text returns defaultvalue, and invalid text throws to the caller.
        /// </summary>
        public long GetInt64Value(
            int     NumberLevels,
            string  Object,
            long    defaultvalue,
            String  Level1, 
            string  Level2 = "",
            string  Level3 = "",
            string  Level4 = "",
            string  Level5 = "")
        {   long Res     = defaultvalue;

            if ((XMLDoc != null) && XMLDocInit)
            {
                if (NumberLevels > 0)
                {   string      TempStr     = GetStringValue(NumberLevels, Object, Level1, Level2, Level3, Level4, Level5);

                    if (TempStr.Length > 0)
                        Res = Convert.ToInt64(TempStr);
                }
            }

            return Res;
        }
        #endregion



        #region "UPDATE" and "INSERT" routines
        /// <summary>
        /// Overwrites the InnerText of an existing element found by GetNode. It never creates an
        /// element, so it returns false when any part of the path or the element itself is missing.
        /// Setting InnerText replaces all child nodes of the element with a single text node.
        /// </summary>
        public bool UpdateStringValue(
                int     NumberLevels,
                string  Object,
                string  Value,
                String  Level1, 
                string  Level2 = "",
                string  Level3 = "",
                string  Level4 = "",
                string  Level5 = "")
         {   bool Res    = false;
     
             if ((XMLDoc != null) && XMLDocInit)
             {
                 if (NumberLevels > 0)
                 {   XmlNode Node     = GetNode(NumberLevels, Object, Level1, Level2, Level3, Level4, Level5);

                     // A null Node means the path did not match, so nothing is changed.
                     if (Node != null)
                     {   Node.InnerText = Value;
                         Res = true;
                     }
                 }
             }

             return Res;
         }   
        
        /// <summary>
        /// Adds or updates the element Object at the path Level1..LevelN. The path walk matches
        /// GetNode: Level1 must be the root name and each deeper level takes the first child with
        /// that name. Intermediate elements are never created; a missing level returns false. At
        /// depth 2 or more, InsertNodeValue updates an existing Object or appends a new one. At
        /// depth 1, Object is appended under the root only if no child already has that name.
        /// </summary>
        public bool InsertStringValue(
                    int     NumberLevels,
                    string  Object,
                    string  Value,
                    String  Level1, 
                    string  Level2 = "",
                    string  Level3 = "",
                    string  Level4 = "",
                    string  Level5 = "")
        {   bool Res    = false;
     
            if ((XMLDoc != null) && XMLDocInit)
            {
                if (NumberLevels > 0)
                {   bool        LevelOK     = false;
                    bool        ErrorExit   = false;

                    // *** Check out if we're still on the right path ***
                    XmlNode     CurrentNode;
                    XmlElement  RootNode    = XMLDoc.DocumentElement;

                    // A document with no root element sets ErrorExit and leaves LevelOK false, so
                    // the method returns false.
                    if (RootNode != null)
                    {   if (Level1 == RootNode.Name)
                        {   // *** Yes, we're still on the path ***
                            LevelOK             = true;
                        }
                        else
                            LevelOK             = false;
                    }
                    else
                        ErrorExit = true;

                    // A root name different from Level1 ends the method here with false, even if
                    // the rest of the path would match.
                    if (LevelOK)
                    {   if (NumberLevels > 1)
                        {   //*** If so, search other levels now ***
                            // Each level searches only the direct children of the element matched
                            // one level up.
                            CurrentNode         = RootNode.FirstChild;

                            bool    Found       = false;
                            ErrorExit           = false;

                            // Linear scan of the siblings. It stops at the first name match or at
                            // the end of the list, so duplicate names resolve to the earliest
                            // element.
                            do
                            {   if (CurrentNode != null)
                                {   if (Level2 == CurrentNode.Name)
                                    {   Found       = true;
                                    }
                                    else
                                        CurrentNode = CurrentNode.NextSibling;
                                }
                                else    // No nodes left on this level
                                    ErrorExit       = true;
                            }
                            while ((Found == false) && (ErrorExit == false));
 
                            // The nesting mirrors NumberLevels: at depth N, the element matched at
                            // LevelN becomes the parent handed to InsertNodeValue. Example:
                            // NumberLevels 2 with Level2 "Motor" inserts Object under the first
                            // Motor child of the root.
                            if (Found)
                            {   if (NumberLevels > 2)
                                {   CurrentNode         = CurrentNode.FirstChild;

                                    Found               = false;
                                    ErrorExit           = false;

                                    do
                                    {   if (CurrentNode != null)
                                        {   if (Level3 == CurrentNode.Name)
                                            {   Found       = true;
                                            }
                                            else
                                                CurrentNode = CurrentNode.NextSibling;
                                        }
                                        else    // No nodes left on this level
                                            ErrorExit       = true;
                                    }
                                    while ((Found == false) && (ErrorExit == false));

                                    if (Found)
                                    {   if (NumberLevels > 3)
                                        {   CurrentNode         = CurrentNode.FirstChild;

                                            Found               = false;
                                            ErrorExit           = false;

                                            do
                                            {   if (CurrentNode != null)
                                                {   if (Level4 == CurrentNode.Name)
                                                    {   Found       = true;
                                                    }
                                                    else
                                                        CurrentNode = CurrentNode.NextSibling;
                                                }
                                                else    // No nodes left on this level
                                                    ErrorExit       = true;
                                            }
                                            while ((Found == false) && (ErrorExit == false));

                                            if (Found)
                                            {   if (NumberLevels > 4)
                                                {   CurrentNode         = CurrentNode.FirstChild;

                                                    Found               = false;
                                                    ErrorExit           = false;

                                                    do
                                                    {   if (CurrentNode != null)
                                                        {   if (Level5 == CurrentNode.Name)
                                                            {   Found       = true;
                                                            }
                                                            else
                                                                CurrentNode = CurrentNode.NextSibling;
                                                        }
                                                        else    // No nodes left on this level
                                                            ErrorExit       = true;
                                                    }
                                                    while ((Found == false) && (ErrorExit == false));

                                                    // Depth 5 or more stops at Level5; NumberLevels
                                                    // above 5 behaves like 5.
                                                    if (Found)
                                                        Res             = InsertNodeValue(Object, Value, CurrentNode);
                                                }
                                                else
                                                    Res                 = InsertNodeValue(Object, Value, CurrentNode);
                                            }
                                        }
                                        else
                                            Res                 = InsertNodeValue(Object, Value, CurrentNode);
                                    }
                                }
                                else
                                    Res                 = InsertNodeValue(Object, Value, CurrentNode);
                            }
                        }
                        else    // 'normal' variable with NumberLevels = 1
                        {   //*** If so, search other levels now ***
                            // Depth 1: Object itself is looked for among the root's children.
                            CurrentNode         = RootNode.FirstChild;

                            bool    Found       = false;
                            ErrorExit           = false;

                            do
                            {   if (CurrentNode != null)
                                {   if (Object == CurrentNode.Name)
                                    {   Found       = true;
                                    }
                                    else
                                        CurrentNode = CurrentNode.NextSibling;
                                }
                                else    // No nodes left on this level
                                    ErrorExit       = true;
                            }
                            while ((Found == false) && (ErrorExit == false));

                            // An existing child named Object is left untouched and Res stays
                            // false. At this depth the method inserts but does not update.
                            if (Found == false)
                            {   if (Value == null)
                                {   XmlElement NewElement   = XMLDoc.CreateElement(Object);

                                    if (NewElement != null)
                                    {   // *** Then there was no node, so insert a new element ***
                                        if (RootNode.AppendChild(NewElement) != null)
                                            Res                      = true;
                                    }
                                }
                                else
                                {   XmlNode NewNode   = XMLDoc.CreateNode(XmlNodeType.Element, Object, null);

                                    if (NewNode != null)
                                    {   NewNode.InnerText    = Value;

                                        if (RootNode.AppendChild(NewNode) != null)
                                            Res                      = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return Res;
        }

        /// <summary>
        /// Stores the flag as the text "true" or "false" through InsertStringValue, with the same
        /// path rules. GetBoolValue reads both forms back.
        /// </summary>
        public bool InsertBoolValue(
            int     NumberLevels,
            string  Object,
            bool    Value,
            String  Level1, 
            string  Level2 = "",
            string  Level3 = "",
            string  Level4 = "",
            string  Level5 = "")
        {   string      StrValue;

            if (Value == true)
                StrValue    = "true";
            else
                StrValue    = "false";

            return InsertStringValue(NumberLevels, Object, StrValue, Level1, Level2, Level3, Level4, Level5);
        }
        #endregion



        /// <summary>
        /// Adds an empty element named NodeName. NumberLevels counts the new node's own level:
        /// NumberLevels 2 with Level1 set to the root name creates the element directly under the
        /// root.
        /// </summary>
        public bool InsertNode(
            int     NumberLevels,
            string  NodeName,
            String  Level1 = "", 
            string  Level2 = "",
            string  Level3 = "",
            string  Level4 = "",
            string  Level5 = "")
        {   
            // Depth is reduced by one and Value is null, so InsertStringValue creates an empty
            // element. Example: InsertNode(3, "Sub", "Config", "Motor") becomes a depth-2 insert
            // that adds Sub under Config/Motor. NumberLevels of 1 or less becomes 0 or less and
            // returns false.
            return InsertStringValue(NumberLevels - 1, NodeName,  null, Level1, Level2, Level3, Level4, Level5);
        }



        #region Private functions
        /// <summary>
        /// Finds the element Object at depth NumberLevels below the root. Level1 must equal the
        /// root name, and Level2 to Level5 are matched in turn against the first child with that
        /// name at each level. The last matched element, or the root at depth 1, is handed to
        /// GetChildNode. Any mismatch returns null.
        /// </summary>
        private XmlNode GetNode(
            int     NumberLevels,
            string  Object,
            String  Level1, 
            string  Level2 = "",
            string  Level3 = "",
            string  Level4 = "",
            string  Level5 = "")
        {   XmlNode Node    = null;

            if ((XMLDoc != null) && XMLDocInit)
            {
                if (NumberLevels > 0)
                {   bool        LevelOK     = false;
                    bool        ErrorExit   = false;

                    // *** Check out if we're still on the right path ***
                    XmlNode     CurrentNode;
                    XmlElement  RootNode    = XMLDoc.DocumentElement;

                    // Level1 is compared by exact, case-sensitive name, as XML element names are.
                    if (RootNode != null)
                    {   if (Level1 == RootNode.Name)
                        {   // *** Yes, we're still on the path ***
                            LevelOK             = true;
                        }
                        else
                            LevelOK             = false;
                    }
                    else
                        ErrorExit = true;

                    if (LevelOK)
                    {   if (NumberLevels > 1)
                        {   //*** If so, search other levels now ***
                            // Starts the scan at the first child of the root; text and comment
                            // nodes are skipped because their names never equal an element name.
                            CurrentNode         = RootNode.FirstChild;

                            bool    Found       = false;
                            ErrorExit           = false;

                            do
                            {   if (CurrentNode != null)
                                {   if (Level2 == CurrentNode.Name)
                                    {   Found       = true;
                                    }
                                    else
                                        CurrentNode = CurrentNode.NextSibling;
                                }
                                else    // No nodes left on this level
                                    ErrorExit       = true;
                            }
                            while ((Found == false) && (ErrorExit == false));
 
                            if (Found)
                            {   if (NumberLevels > 2)
                                {   CurrentNode         = CurrentNode.FirstChild;

                                    Found               = false;
                                    ErrorExit           = false;

                                    do
                                    {   if (CurrentNode != null)
                                        {   if (Level3 == CurrentNode.Name)
                                            {   Found       = true;
                                            }
                                            else
                                                CurrentNode = CurrentNode.NextSibling;
                                        }
                                        else    // No nodes left on this level
                                            ErrorExit       = true;
                                    }
                                    while ((Found == false) && (ErrorExit == false));

                                    if (Found)
                                    {   if (NumberLevels > 3)
                                        {   CurrentNode         = CurrentNode.FirstChild;

                                            Found               = false;
                                            ErrorExit           = false;

                                            do
                                            {   if (CurrentNode != null)
                                                {   if (Level4 == CurrentNode.Name)
                                                    {   Found       = true;
                                                    }
                                                    else
                                                        CurrentNode = CurrentNode.NextSibling;
                                                }
                                                else    // No nodes left on this level
                                                    ErrorExit       = true;
                                            }
                                            while ((Found == false) && (ErrorExit == false));

                                            if (Found)
                                            {   if (NumberLevels > 4)
                                                {   CurrentNode         = CurrentNode.FirstChild;

                                                    Found               = false;
                                                    ErrorExit           = false;

                                                    do
                                                    {   if (CurrentNode != null)
                                                        {   if (Level5 == CurrentNode.Name)
                                                            {   Found       = true;
                                                            }
                                                            else
                                                                CurrentNode = CurrentNode.NextSibling;
                                                        }
                                                        else    // No nodes left on this level
                                                            ErrorExit       = true;
                                                    }
                                                    while ((Found == false) && (ErrorExit == false));

                                                    // Path segments beyond Level5 are not supported; any
                                                    // NumberLevels of 5 or more walks five levels.
                                                    if (Found)
                                                        Node                = GetChildNode(Object, CurrentNode);
                                                }
                                                else
                                                    Node                = GetChildNode(Object, CurrentNode);
                                            }
                                        }
                                        else
                                            Node                = GetChildNode(Object, CurrentNode);
                                    }
                                }
                                else
                                    Node                = GetChildNode(Object, CurrentNode);
                            }
                        }
                        else    // 'normal' variable with NumberLevels = 1
                        {   Node                = GetChildNode(Object, RootNode);
                        }
                    }
                }
            }

            return Node;
        }
     
        /// <summary>
        /// Returns Object if it names Node or any later sibling of Node, otherwise "".
        /// InsertNodeValue uses the result only as an exists test. A null Node gives "".
        /// </summary>
        private string GetNodeName(
            string  Object,
            XmlNode Node)
        {   string      Res = "";

            if (Node != null)
            {   do
                {   if (Object == Node.Name)
                    {   Res         = Node.Name;
                    }
                    else
                         Node = Node.NextSibling;
                }
                while ((Res.Length == 0 ) && (Node != null));
            }


            return Res;
        }

        /// <summary>
        /// Changes the first child's value of the first sibling named Object; an element with no
        /// children gets Value as its text.
        /// </summary>
        private bool UpdateNodeValue(
            string  Object,
            string  Value,
            XmlNode Node)
        {   bool    Res     = false;

            if (Node != null)
            {   do
                {   if (Object == Node.Name)
                    {    if (Node.FirstChild != null)
                             Node.FirstChild.Value   = Value;
                         else
                             Node.InnerText          = Value;
                         // Only the first sibling with the name is changed; later duplicates keep
                         // their values.
                         Res                         = true;
                    }
                    else
                        Node = Node.NextSibling;
                }
                while ((Res == false) && (Node != null));
            }

            return Res;
        }

        /// <summary>
        /// Updates or appends the child Object of CurrentNode. If a child with that name exists,
        /// UpdateNodeValue changes its first child's value, or its text if it has no children.
        /// Otherwise a new element is appended as the last child, empty when Value is null or
        /// holding Value as text.
        /// </summary>
        private bool InsertNodeValue(
            string  Object,
            string  Value,
            XmlNode CurrentNode)
        {   bool    Res     = false;

            // Existence is tested on CurrentNode's children, so only direct children count; a
            // deeper element with the same name is ignored.
            if (GetNodeName(Object, CurrentNode.FirstChild).Length > 0)
            {   Res     = UpdateNodeValue(Object, Value, CurrentNode.FirstChild);
            }
            else    // key node not found
            {   if (Value == null)
                {   XmlElement NewElement   = XMLDoc.CreateElement(Object);

                    if (NewElement != null)
                    {   // *** Then there was no node, so insert a new element ***
                        if (CurrentNode.AppendChild(NewElement) != null)
                            Res                        = true;
                    }
                }
                else
                {   XmlNode NewNode   = XMLDoc.CreateNode(XmlNodeType.Element, Object, null);

                    if (NewNode != null)
                    {   NewNode.InnerText    = Value;

                        if (CurrentNode.AppendChild(NewNode) != null)
                            Res                        = true;
                    }
                }
            }

            return Res;
        }
   
        /// <summary>
        /// Returns the first direct child of CurrentNode whose name equals Object, or null if there
        /// is none. A parent with no children returns null on the first pass.
        /// </summary>
        private XmlNode GetChildNode(
            string  Object,
            XmlNode CurrentNode)
        {   XmlNode Node    = null;
            
            XmlNode NextNode;
            bool    Found   = false;
            bool    NoMoreNodes = false;

            // Only the children are searched, not CurrentNode itself, so Object must lie exactly
            // one level below the matched path.
            NextNode     = CurrentNode.FirstChild;

            do
            {   if (NextNode != null)
                {   if (Object == NextNode.Name)
                    {   Found       = true;
                    }
                    else
                        NextNode = NextNode.NextSibling;
                }
                else    // No nodes left on this level
                    NoMoreNodes     = true;
            }
            while ((Found == false) && (NoMoreNodes == false));

            if (Found)
                Node            = NextNode;

            return Node;
        }
        #endregion
    };
}
