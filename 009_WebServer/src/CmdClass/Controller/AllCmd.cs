/*
 * Converts between byte arrays and structs through unmanaged memory. ByteToStruct copies the bytes
 * into a block from AllocHGlobal and reads it back with PtrToStructure. StructToBytes writes a
 * struct with StructureToPtr and copies the block out. Both free the block before returning.
 * ByteToStruct returns null when the array is shorter than the struct's marshaled size, and it
 * ignores any bytes past that size.
 */
using CmdClass.Controller;
using System;

namespace CmdClass.Controller
{
    public static class TCPBufAndStruct
    {
        /// <summary>
        /// byte 数组转 struct
        /// </summary>
        /// <param name="bytes">byte数组</param>
        /// <param name="type">struct类型</param>
        /// <returns></returns>
         public static object ByteToStruct(byte[] bytes, Type type)
        { 
            //得到结构体的大小
            int size = System.Runtime.InteropServices.Marshal.SizeOf(type);
            //byte数组长度小于结构体的大小
            if (size > bytes.Length)
                return null;

            //分配结构体大小的内存空间
            IntPtr structPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);

            //将byte数组拷到分配好的内存空间
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, structPtr, size);
            //将内存空间转换为目标结构体
            object obj = System.Runtime.InteropServices.Marshal.PtrToStructure(structPtr, type);
            //释放内存空间
            System.Runtime.InteropServices.Marshal.FreeHGlobal(structPtr);
            //返回结构体
            return obj;
        }
        
        /// <summary>
        /// size should be the struct's marshaled size (Marshal.SizeOf); the returned array is
        /// exactly size bytes long.
        /// </summary>
        public static byte[] StructToBytes(Object structObj, int size)
        {
            byte[] bytes = new byte[size];

            // The block is freshly allocated and freed right after the copy, so StructureToPtr
            // gets fDeleteOld = false because there is no earlier struct in it to release.
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);

            //Struct->IntPtr

            System.Runtime.InteropServices.Marshal.StructureToPtr(structObj, ptr, false);

            System.Runtime.InteropServices.Marshal.Copy(ptr, bytes, 0, size);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

            return bytes;//返回字节数组

        }

 
    }

}
