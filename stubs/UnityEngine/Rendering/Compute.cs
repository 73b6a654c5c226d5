// Stand-in for the Unity engine's UnityEngine.ComputeShader and ComputeBuffer, written for this
// project from its callers in src/.
// No kernel runs: shader values, bound buffers and dispatches are recorded; a buffer is plain
// memory (zeros unless a host fills it with SetData) with an append counter.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum ComputeBufferType { Default = 0, Raw = 1, Append = 2, Counter = 4, Structured = 16 }

    public sealed class ComputeShader : Object
    {
        private readonly List<string> _kernels = new List<string>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<(int, string), Texture> _textures = new Dictionary<(int, string), Texture>();
        private readonly Dictionary<(int, string), ComputeBuffer> _buffers = new Dictionary<(int, string), ComputeBuffer>();

        /// <summary>For the host: a compute shader asset of that name (a kernel's thread group is 8 x 8 x 1).</summary>
        public ComputeShader(string name)
        {
            this.name = name;
        }

        /// <summary>Every Dispatch so far: kernel index and thread group counts.</summary>
        public readonly List<(int kernel, int x, int y, int z)> dispatches = new List<(int, int, int, int)>();

        public int FindKernel(string name)
        {
            int index = _kernels.IndexOf(name);
            if (index >= 0) return index;
            _kernels.Add(name);
            return _kernels.Count - 1;
        }

        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
        {
            x = 8;
            y = 8;
            z = 1;
        }

        public void SetFloat(string name, float val) => _floats[name] = val;

        public float GetFloat(string name) => _floats.TryGetValue(name, out float v) ? v : 0f;

        public void SetTexture(int kernelIndex, string name, Texture texture) => _textures[(kernelIndex, name)] = texture;

        public Texture GetTexture(int kernelIndex, string name) => _textures.TryGetValue((kernelIndex, name), out Texture t) ? t : null;

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => _buffers[(kernelIndex, name)] = buffer;

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
            => dispatches.Add((kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ));
    }

    public sealed class ComputeBuffer
    {
        private byte[] _data;
        private int _counter;

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            _data = new byte[(long)count * stride];
        }

        public void SetCounterValue(uint counterValue) => _counter = (int)counterValue;

        /// <summary>Writes the source's append counter as an int into the destination at the byte offset.</summary>
        public static void CopyCount(ComputeBuffer src, ComputeBuffer dst, int dstOffsetBytes)
            => BitConverter.TryWriteBytes(dst._data.AsSpan(dstOffsetBytes, 4), src._counter);

        /// <summary>For the host (standing in for a kernel): fills the buffer from the start.</summary>
        public void SetData<T>(T[] data) where T : struct
            => MemoryMarshal.AsBytes(data.AsSpan()).CopyTo(_data);

        public void GetData<T>(T[] data) where T : struct => GetData(data, 0, 0, data.Length);

        public void GetData<T>(T[] data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
        {
            int size = Unsafe.SizeOf<T>();
            Span<byte> source = _data.AsSpan(computeBufferStartIndex * size, count * size);
            source.CopyTo(MemoryMarshal.AsBytes(data.AsSpan(managedBufferStartIndex, count)));
        }

        public void Release() => _data = null;
    }
}
