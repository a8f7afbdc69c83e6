using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    [XmlRoot(Namespace = "http://www.dratavo.net/connect-definitions", IsNullable = false)]
    public class Constraints
    {
        private List<Constraint> constraintField;

        [XmlElement("Constraint")]
        public List<Constraint> Constraint
        {
            get => constraintField;
            set => constraintField = value;
        }

        private static XmlSerializer serializer;

        private static XmlSerializer Serializer
        {
            get
            {
                if (serializer == null)
                    serializer = new XmlSerializer(typeof(Constraints));

                return serializer;
            }
        }

        public virtual string Serialize()
        {
            StreamReader sr = null;
            MemoryStream ms = null;

            try
            {
                ms = new MemoryStream();
                Serializer.Serialize(ms, this);
                ms.Seek(0, SeekOrigin.Begin);

                sr = new StreamReader(ms);
                var xml = sr.ReadToEnd();

                return xml;
            }
            finally
            {
                sr?.Dispose();
                ms?.Dispose();
            }
        }

        public static bool Deserialize(string xml, out Constraints obj, out Exception exception)
        {
            exception = null;
            obj = null;

            try
            {
                obj = Deserialize(xml);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public static bool Deserialize(string xml, out Constraints obj)
        {
            Exception exception;
            return Deserialize(xml, out obj, out exception);
        }

        public static Constraints Deserialize(string xml)
        {
            StringReader sr = null;

            try
            {
                sr = new StringReader(xml);

                return (Constraints)Serializer.Deserialize(XmlReader.Create(sr));
            }
            finally
            {
                sr?.Dispose();
            }
        }

        public virtual bool SaveToFile(string fileName, out Exception exception)
        {
            exception = null;

            try
            {
                SaveToFile(fileName);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName)
        {
            StreamWriter sr = null;
            try
            {
                var xml = Serialize();

                FileInfo file = new FileInfo(fileName);
                sr = file.CreateText();

                sr.WriteLine(xml);
                sr.Close();
            }
            finally
            {
                sr?.Dispose();
            }
        }

        public static bool LoadFromFile(string fileName, out Constraints obj, out Exception exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out Constraints obj)
        {
            Exception exception;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static Constraints LoadFromFile(string fileName)
        {
            FileStream file = null;
            StreamReader sr = null;
            try
            {
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(file);

                var xml = sr.ReadToEnd();

                sr.Close();
                file.Close();

                return Deserialize(xml);
            }
            finally
            {

                sr?.Dispose();
                file?.Dispose();
            }
        }
    }
}
