/*
 * Builds C# source for a class named DynamicClass, with one public object property per XML node,
 * and compiles it in memory with the CodeDom C# provider. The CreateAssembly overloads then create
 * instances of that class. The two Reflection methods read and write public properties by name on
 * any object, not only the generated type.
 */
using System.Text;
using System.Reflection;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml;

namespace TORVITRO
{
    public   class DynamicalyAssembly 
    {
        
        public DynamicalyAssembly()
        { 

        }

        /// <summary>
        /// For "Temp" this returns a private field _Temp set to 0 (a boxed int until written) and a
        /// property Temp with get and set.
        /// </summary>
        static string PropertyString(string propertyName)
        {
           // using property write program，三步曲：声明变量；声明是公有属性，读写定义；
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append("\n private object _" + propertyName + "   =   0;\n");
            sb.Append(" public object " + propertyName + "\n");
            sb.Append(" {\n");
            sb.Append(" get{ return _" + propertyName + ";}   \n");
            sb.Append(" set{ _" + propertyName + " = value;}\n");
            sb.Append(" }\n");
            return sb.ToString();
        }
        public static Assembly NewAssembly(System.Xml.XmlNodeList nodes)//创建程序集
        {
            CSharpCodeProvider objProvider = new CSharpCodeProvider();//以何种语言编写
            CompilerParameters objCParameters = new CompilerParameters();
            objCParameters.GenerateExecutable = false;
            objCParameters.GenerateInMemory = true;

            StringBuilder sb = new StringBuilder();
            sb.Append("public class DynamicClass \n");
            sb.Append("{\n");
            for (int i = 0; i < nodes.Count; i++)
            {
                // Each node needs a Name attribute, or the indexer yields null and .Value throws.
                // Names must be valid C# identifiers and distinct, because each one becomes a
                // member of the same class.
                sb.Append(PropertyString(nodes[i].Attributes["Name"].Value));//调用函数输出返回值
            }
            sb.Append("}");
            Debug.WriteLine(sb.ToString());

            CompilerResults cr = objProvider.CompileAssemblyFromSource(objCParameters, new string[] { sb.ToString() });//编译
            Assembly objAssembly = cr.CompiledAssembly;
            return objAssembly;
        }
        /// <summary>
        /// Writes value to every public writable property with this name. If none matches, nothing
        /// happens and no error is raised.
        /// </summary>
        public void ReflectionSetProperty(object objClass, string propertyName, object value)//set实体
        {

            PropertyInfo[] zh = objClass.GetType().GetProperties();

            foreach (PropertyInfo pi in zh)
            {
                if (pi.Name == propertyName && pi.CanWrite)
                {
                    pi.SetValue(objClass, value, null);

                }
            }
        }
        public object ReflectionGetProperty(object objClass, string propertyName)//返回值
        {
            PropertyInfo[] zh = objClass.GetType().GetProperties();
        
            foreach(PropertyInfo pi in zh)
            {
                if (pi.Name == propertyName && pi.CanRead)
                return pi.GetValue(objClass, null);
            }

            // Returned when no readable property matches, so a missing property and one holding ""
            // look the same to the caller.
            return "";
        }
        public object CreateAssembly(System.Xml.XmlNodeList nodes)
        {
            Assembly objAssembly = NewAssembly(nodes);
            object obj = objAssembly.CreateInstance("DynamicClass");
            return obj;

           
        }
        /// <summary>
        /// Compiles only when assembly is null, so a caller can keep one compiled assembly and
        /// create many instances from it.
        /// </summary>
        public object CreateAssembly(System.Reflection.Assembly assembly, System.Xml.XmlNodeList nodes)
        {
            if (assembly==null)
                assembly = NewAssembly(nodes);
            object obj = assembly.CreateInstance("DynamicClass");
            return obj;


        }



    }
}
