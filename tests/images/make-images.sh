#!/bin/bash
# Builds the VHDX test images (see the numbered parts below). Run as root.
# Debian packages: qemu-utils fdisk ntfs-3g dosfstools mtools exfatprogs exfat-fuse python3
# Usage: tests/images/make-images.sh [OUTDIR]   (default tests/images/out; wiped and rebuilt)
# Per image, OUTDIR also gets <image>.manifest: "# image" and "# partition<TAB>N<TAB>FS<TAB>START
# <TAB>SIZE<TAB>NOTE" lines (bytes), then per item PART<TAB>d|f<TAB>PATH<TAB>SIZE<TAB>DELETED(0|1);
# and src/<image>/<N>/, the files put in partition N (src/samples: the carving samples).
# Each partition has readme.txt, tiny.txt (resident on NTFS), empty.txt, big.bin, docs/a.txt,
# docs/deep/b.bin and the deleted docs/gone.txt.
set -Eeuo pipefail
OUT=${1:-$(cd "$(dirname "$0")" && pwd)/out}
if [ -n "$(ls -A "$OUT" 2>/dev/null)" ] && [ ! -e "$OUT/.images" ]; then
  echo "$OUT was not made by this script; not wiping it" >&2; exit 1
fi
rm -rf "$OUT"; mkdir -p "$OUT/src"; touch "$OUT/.images"; OUT=$(cd "$OUT" && pwd)
W=$(mktemp -d); FPID=; LOOP=
cleanup() {
  set +e; [ -z "$FPID" ] || { umount "$W/m" || umount -l "$W/m"; wait "$FPID"; }
  [ -z "$LOOP" ] || losetup -d "$LOOP"; rm -rf "$W"
}
trap cleanup EXIT; trap 'exit 1' INT TERM; trap 'echo "make-images.sh: line $LINENO failed" >&2' ERR
export MTOOLS_SKIP_CHECK=1

cat > "$W/gen.py" <<'EOF'
import math, os, random, re, struct, sys, time, zlib
P = struct.pack

def rnd(seed, n):  # fixed-seed bytes; a 0 every 512 bytes, so no sector starts like a sample
    b = bytearray(random.Random(seed).randbytes(int(n))); b[::512] = bytes(len(b[::512])); return bytes(b)

def mkzip(files, flags):  # deflated, an empty file stored; version 20 with flags 6 is the Office 2007 header
    out = cd = b''
    for name, data in files:
        c = zlib.compressobj(9, 8, -15); c = c.compress(data) + c.flush() if data else b''
        h = (20, flags, 8 if data else 0, 0, 0x5a21, zlib.crc32(data), len(c), len(data), len(name))
        cd += P('<IH5H3I5HII', 0x02014b50, 20, *h, 0, 0, 0, 0, 0, len(out)) + name
        out += P('<I5H3I2H', 0x04034b50, *h, 0) + name + c
    return out + cd + P('<I4HIIH', 0x06054b50, 0, 0, len(files), len(files), len(cd), len(out), 0)

# The samples; k pads each one until it is good() (below).
def jpg(k):  # grey 384x256 of flat 8x8 tiles: DC only, own Huffman tables
    seg = lambda m, p: P('>BBH', 255, m, len(p) + 2) + p
    bits, prev = '', 0
    for i in range(1536):
        dc = int(900 * math.sin(i % 48 / 5) * math.cos(i // 48 / 3)); d, prev = dc - prev, dc; s = abs(d).bit_length()
        bits += format(s, '04b') + (format((d if d > 0 else d - 1) & (1 << s) - 1, '0%db' % s) if s else '') + '0'
    bits += '1' * (-len(bits) % 8)
    return (b'\xff\xd8' + seg(0xFE, b'sample jpeg' + b'.' * k) + seg(0xDB, b'\0' + b'\1' * 64)
            + seg(0xC0, P('>BHHBBBB', 8, 256, 384, 1, 1, 17, 0)) + seg(0xC4, bytes([0, 0, 0, 0, 12] + [0] * 12
            + list(range(12)) + [16, 1] + [0] * 16)) + seg(0xDA, b'\1\1\0\0\x3f\0')
            + int(bits, 2).to_bytes(len(bits) // 8, 'big').replace(b'\xff', b'\xff\0') + b'\xff\xd9')

def png(k):
    ch = lambda t, p: P('>I', len(p)) + t + p + P('>I', zlib.crc32(t + p))
    raw = bytes(v & 255 for y in range(64) for x in range(-1, 96) for v in ((0,) if x < 0 else (x * 4 ^ y * 3, x * y, x + y)))
    return (b'\x89PNG\r\n\x1a\n' + ch(b'IHDR', P('>IIBBBBB', 96, 64, 8, 2, 0, 0, 0))
            + ch(b'tEXt', b'Comment\0sample png' + b'.' * k) + ch(b'IDAT', zlib.compress(raw, 9)) + ch(b'IEND', b''))

def gif(k):  # 96x64, 256 colours, LZW of 9-bit literals with a clear code every 250 pixels
    c = [v for i in range(6144) for v in [256] * (i % 250 == 0) + [(i % 96 // 8 * 16 + i // 768 * 7 + i % 96 * (i // 96)) & 255]]
    d = int(''.join(format(v, '09b') for v in reversed(c + [257])), 2).to_bytes((9 * len(c) + 16) // 8, 'little')
    return (b'GIF89a' + P('<HHBBB', 96, 64, 0xF7, 0, 0) + bytes(v & 255 for i in range(256) for v in (i, i * 5, ~i))
            + b'!\xfe' + bytes([10 + k]) + b'sample gif' + b'.' * k + b'\0,' + P('<HHHHB', 0, 0, 96, 64, 0) + b'\x08'
            + b''.join(bytes([len(d[i:i+255])]) + d[i:i+255] for i in range(0, len(d), 255)) + b'\0;')

def pdf(k):  # one page of coloured squares
    s = b''.join(b'%.2f .5 .5 rg %d %d 40 40 re f\n' % (i / 99, 60 + i % 10 * 50, 100 + i // 10 * 60) for i in range(100)) + b' ' * k
    o = [b'/Type /Catalog /Pages 2 0 R >>', b'/Type /Pages /Kids [3 0 R] /Count 1 >>',
         b'/Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R >>', b'/Length %d >>\nstream\n%s\nendstream' % (len(s), s)]
    out, x = b'%PDF-1.4\n', b''
    for i, v in enumerate(o): x += b'%010d 00000 n \n' % len(out); out += b'%d 0 obj\n<< %s\nendobj\n' % (i + 1, v)
    d = out + b'xref\n0 5\n0000000000 65535 f \n%strailer\n<< /Size 5 /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n' % (x, len(out))
    u = b'1 0 obj\n<< /Type /Catalog /Pages 2 0 R /PageLayout /SinglePage >>\nendobj\n'  # an incremental update: a second %%EOF
    return d + u + (b'xref\n0 1\n0000000000 65535 f \n1 1\n%010d 00000 n \ntrailer\n<< /Size 5 /Root 1 0 R /Prev %d >>\nstartxref\n%d\n%%%%EOF\n'
                    % (len(d), len(out), len(d) + len(u)))

def bmp(k):  # 80x60, 24 bits; length in the header, as for wav
    p = bytes(v & 255 for y in range(60) for x in range(80) for v in (x * 3, y * 4, x + y))
    return b'BM' + P('<IHHIIiiHHIIiiII', 54 + len(p), 0, 0, 54, 40, 80, 60, 1, 24, 0, len(p), 2835, 2835, 0, 0) + p

def wav(k):  # 1 s of 440 Hz, 8 kHz, 8 bits, mono
    d = bytes(int(128 + 99 * math.sin(i * 0.3456)) for i in range(8000))
    return P('<4sI8sIHHIIHH4sI', b'RIFF', 36 + len(d), b'WAVEfmt ', 16, 1, 1, 8000, 8000, 1, 8, b'data', len(d)) + d

def mp3(k):  # 24 silent MPEG-1 layer III frames, 128 kbit/s, 44.1 kHz, 417 bytes each
    return (b'\xff\xfb\x90\x64' + bytes(413)) * 24

def zip(k):
    return mkzip([(b'hello.txt', b'Hello from the sample zip' + b'.' * k), (b'docs/notes/empty file.txt', b''), (b'n.txt', b' '.join(b'%d' % (i * i) for i in range(1500)))], 0)

def docx(k):
    ns, ct = b'http://schemas.openxmlformats.org/', b'application/vnd.openxmlformats-'
    return mkzip([(b'[Content_Types].xml', b'<Types xmlns="%spackage/2006/content-types"><Default Extension="rels" ContentType="%spackage.'
                   b'relationships+xml"/><Override PartName="/word/document.xml" '
                   b'ContentType="%sofficedocument.wordprocessingml.document.main+xml"/></Types>' % (ns, ct, ct)),
                  (b'_rels/.rels', b'<Relationships xmlns="%spackage/2006/relationships"><Relationship Id="rId1" Type="%sofficeDocument/'
                   b'2006/relationships/officeDocument" Target="word/document.xml"/></Relationships>' % (ns, ns)),
                  (b'word/document.xml', b'<w:document xmlns:w="%swordprocessingml/2006/main"><w:body>%s</w:body></w:document>' % (ns,
                   b''.join(b'<w:p><w:r><w:t>Sample DOCX paragraph %d</w:t></w:r></w:p>' % i for i in range(60 + k))))], 6)

# The carver (FileTypeSignatures.cs) ends a file at the first match (from byte 1 of a cluster)
# plus an offset. Good: that is the true end, not near a sector end.
E = dict(jpg=(rb'\xff\xd9\0{5}', 2), png=(rb'IEND\xaeB`\x82', 8), docx=(rb'PK\x05\x06', 22), zip=(rb'PK\x05\x06(?=.{14}\0{3})', 22),
         gif=(rb'\0;(?=.\0\0)', 2), pdf=(rb'\n%%EOF\n(?=\0*$)', 7))
def good(kind, d):
    m = kind not in E or re.compile(E[kind][0], re.S).search(d + bytes(512), 1)
    return m is True or m and m.start() + E[kind][1] == len(d) and 32 <= len(d) % 512 <= 480

def samples(out):
    os.makedirs(out)
    for kind in [*E, 'bmp', 'wav', 'mp3']:
        open('%s/sample.%s' % (out, kind), 'wb').write(next(d for d in map(globals()[kind], range(200)) if good(kind, d)))

def tree(d, seed, big, flags, sd):
    r, b = b'Contents of report.txt, now in the recycle bin.\r\n' * 20, '$RECYCLE.BIN/S-1-5-21-1-1-1-1001/$'
    f = {'readme.txt': b'Test volume %s\r\n' % seed.encode(), 'empty.txt': b'', 'big.bin': rnd(seed, big),
         'tiny.txt': b'A tiny file, resident in its MFT record on NTFS.\r\n',
         'docs/a.txt': b''.join(b'line %04d of docs/a.txt\r\n' % i for i in range(100)), 'docs/deep/b.bin': rnd(seed + 'b', 5000),
         'docs/gone.txt': b''.join(b'deleted line %04d\r\n' % i for i in range(300))}
    if 'r' in flags:  # $I: version 1, size, deletion FILETIME, original path in 520 bytes
        f[b + 'RABC123.txt'] = r
        f[b + 'IABC123.txt'] = P('<QQQ', 1, len(r), 133486382450000000) + r'C:\Users\me\report.txt'.encode('utf-16le').ljust(520, b'\0')
    for n in os.listdir(sd) if 's' in flags else []: f['samples/' + n] = open(os.path.join(sd, n), 'rb').read()
    if 'n' in flags: f.update({' '.join(['long file name %02d' % i] * 7) + '.txt': b'' for i in range(22)})
    if 'p' in flags: f['photo.png'] = open(os.path.join(sd, 'sample.png'), 'rb').read()
    if 'w' in flags: f.update({'list/f%02d.txt' % i: b'' for i in range(40)})
    if 'e' in flags or 'E' in flags: f.update({'e%03d.txt' % i: b'' for i in range(11 if 'e' in flags else 507)})
    if 'u' in flags: f['stroke \u04ff.txt'] = b'Its long name holds U+04FF, whose UTF-16 has a 0xFF byte.\r\n'
    for p, data in f.items():
        p = os.path.join(d, p); os.makedirs(os.path.dirname(p), exist_ok=True); open(p, 'wb').write(data)
    t = time.mktime((2021, 6, 15, 10, 20, 58, 0, 0, -1)); os.utime(os.path.join(d, 'readme.txt'), (t, t))  # kept on FAT

def root3(raw):  # a new FAT32 volume's root moved from cluster 2 to 3, as other formatters may place it
    f = open(raw, 'r+b'); b = bytearray(f.read(512)); b[44:48] = P('<I', 3)
    res, fats, per = struct.unpack_from('<H', b, 14)[0], b[16], struct.unpack_from('<I', b, 36)[0]
    for sector in (0, struct.unpack_from('<H', b, 50)[0]): f.seek(sector * 512); f.write(b)  # and its backup
    for i in range(fats): f.seek((res + i * per) * 512 + 8); f.write(P('<II', 0, 0x0ffffff8))  # FAT[2] free, FAT[3] ends

def mftcheck(raw, *ino):  # the files' MFT records outlived the FAT32 format, the fillers' did not
    d = open(raw, 'rb').read()
    found = {struct.unpack_from('<I', d, i + 44)[0] for i in range(0, len(d), 1024) if d[i:i+5] == b'FILE0'}
    assert {r for r in found if r >= 64} == set(map(int, ino))

def nodates(raw):  # docs/a.txt's creation and access stamps zero, as where they are not kept
    f = open(raw, 'r+b'); d = f.read(); i = d.find(b'A       TXT ')
    if i >= 0: f.seek(i + 13); f.write(bytes(7)); return
    i = d.index(b'\xc1\0' + 'a.txt'.encode('utf-16le')) - 64  # exFAT: its entry set, with a new checksum
    e = bytearray(d[i:i + 96]); e[8:12] = e[16:20] = bytes(4); c = 0
    for k in set(range(96)) - {2, 3}: c = ((c & 1) << 15) + (c >> 1) + e[k] & 0xffff
    e[2:4] = P('<H', c); f.seek(i); f.write(e)

# The deleted folders loop1 to loop3 as damaged or stale records can be: loop1 and loop2 name each
# other as parent, loop2's security descriptor is 0 bytes long, loop3's file name is not a folder's.
def loops(raw, *ino):
    f = open(raw, 'r+b'); d = f.read(); u = lambda t, o: struct.unpack_from(t, d, o)[0]; fn, sd = [], []
    for i in ino:  # its MFT record: standard information, file name, security descriptor, ...
        r = int(i) * 1024 + u('<Q', 48) * d[13] * 512; a = r + u('<H', r + 20); b = a + u('<I', a + 4); c = b + u('<I', b + 4)
        assert (d[a], d[b], d[c]) == (0x10, 0x30, 0x50); fn.append(b + u('<H', b + 20)); sd.append(c)
    for n in 0, 1: f.seek(fn[n]); f.write(P('<Q', int(ino[1 - n]))[:6])
    f.seek(sd[1] + 4); f.write(bytes(4))
    f.seek(fn[2] + 56); f.write(P('<I', u('<I', fn[2] + 56) & ~0x10000000))

globals()[sys.argv[1]](*sys.argv[2:])
EOF
py() { python3 "$W/gen.py" "$@"; }
mnt() { # mnt FS RAW: mount RAW on $W/m with ntfs-3g, or exfat-fuse on a loop device
  mkdir -p "$W/m"
  if [ "$1" = ntfs ]; then ntfs-3g -o no_detach "$2" "$W/m" &>/dev/null &
  else LOOP=$(losetup -f --show "$2"); mount.exfat-fuse -d "$LOOP" "$W/m" &>/dev/null &
  fi
  FPID=$!
  for _ in {1..100}; do mountpoint -q "$W/m" && return; sleep 0.1; done; exit 1
}
umnt() { sync; umount "$W/m"; wait "$FPID"; FPID=; [ -z "$LOOP" ] || losetup -d "$LOOP"; LOOP=; }
mkfs_() { # mkfs_ FS RAW START_SECTOR: (quick) format RAW
  case $1 in
    ntfs) mkfs.ntfs -q -F -Q -s 512 -p "$3" -H 255 -S 63 "$2" 2>/dev/null ;;
    fat32) mkfs.vfat -F 32 -s 1 -h "$3" "$2" >/dev/null ;;  # 512-byte clusters, > 65525 of them
    fat16) mkfs.vfat -F 16 -s 2 -h "$3" "$2" >/dev/null ;;
    exfat) mkfs.exfat "$2" >/dev/null ;;
  esac
}
disk() { # disk IMG SIZE_MIB: empty raw disk, partition table from stdin (sfdisk)
  truncate -s "$2M" "$W/$1.raw"; sfdisk -q --no-reread --no-tell-kernel "$W/$1.raw" >/dev/null
  echo "# image $1.vhdx" > "$W/$1.head"; : > "$W/$1.items"
}
vhdx() { # vhdx IMG: the manifest and the dynamic VHDX (1 MiB blocks)
  cat "$W/$1.head" "$W/$1.items" > "$OUT/$1.manifest"
  qemu-img convert -f raw -O vhdx -o subformat=dynamic,block_size=1M "$W/$1.raw" "$OUT/$1.vhdx"
}

# part IMG N FS START_MIB SIZE_MIB BIGSIZE FLAGS [NOTE]: make partition N of disk IMG.
# FLAGS: r recycle bin, s samples, F quick-format with the same FS after filling,
# X fill an NTFS volume, then make FAT32 over it, z no creation and access dates on docs/a.txt,
# g append to big.bin once the other files are in (its clusters then chain in the FAT), n 22 empty
# files with 129-letter names in the root (11 entries each on exFAT: the root takes three 4 KiB
# clusters, the 10th entry set ends the first, the 22nd spans the second and third), p the PNG
# sample as photo.png in the root, w 40 empty files in list/ (a full first cluster) and, after the
# format, three empty files with long names in new/ and in the root (new/ and the FAT32 root then
# take more than one cluster), e 11 (E 507) empty files in the root, which then fills its last entry (the
# FAT32 root's one 512-byte cluster, whose FAT entry is mkfs's end mark 0x0FFFFFF8; the 512-entry
# FAT16 root), c the FAT32 root at cluster 3 instead of 2, u a file whose long name holds U+04FF.
# l the deleted NTFS folders loop1 to loop3, damaged (see loops). readme.txt keeps its time
# 2021-06-15 10:20:58 on FAT.
part() {
  local img=$1 n=$2 fs=$3 s=$(($4 * 2048)) src=$OUT/src/$1/$2 raw=$W/part.raw ino ln
  py tree "$src" "$img/$n" "$6" "$7" "$OUT/src/samples"
  rm -f "$raw"; truncate -s "$5M" "$raw"
  if [[ $7 = *X* ]]; then
    # The MFT starts 16 KiB in, where the FAT32 tables go: 473 filler records (deleted
    # again) push the files' records past them.
    mkfs_ ntfs "$raw" $s; mnt ntfs "$raw"
    mkdir "$W/m/fill"; touch "$W/m/fill/f"{001..472}; cp -r "$src"/. "$W/m"
    ino=$(find "$W/m" -mindepth 1 -name fill -prune -o -printf '%i ')
    rm -r "$W/m/fill" "$W/m/docs/gone.txt"; umnt
    mkfs_ fat32 "$raw" $s; py mftcheck "$raw" $ino
  else
    mkfs_ "$fs" "$raw" $s
    case $fs in
      fat*) [[ $7 != *c* ]] || py root3 "$raw"
            LC_ALL=C.UTF-8 mcopy -m -s -Q -i "$raw" "$src"/* ::/; mdel -i "$raw" ::/docs/gone.txt; fsck.vfat -n "$raw" >/dev/null ;;
      *) mnt "$fs" "$raw"
         if [ "$fs" = ntfs ]; then  # docs made after its items, which come first in the MFT; gone.txt deleted in it twice
           cp -r "$src"/docs/{a.txt,deep,gone.txt} "$W/m"; cp "$W/m/gone.txt" "$W/m/gone2.txt"; mkdir "$W/m/docs"
           mv "$W/m"/{a.txt,deep,gone.txt} "$W/m/docs"
         fi
         cp -r "$src"/. "$W/m"
         [[ $7 != *g* ]] || head -c 5000 "$src/docs/deep/b.bin" | tee -a "$src/big.bin" >> "$W/m/big.bin"
         [[ $7 != *l* ]] || { mkdir "$W/m"/loop{1,2,3}; ino=$(stat -c %i "$W/m"/loop{1,2,3}); }
         sync; rm "$W/m/docs/gone.txt"
         [ "$fs" != ntfs ] || { mv "$W/m/gone2.txt" "$W/m/docs/gone.txt"; rm "$W/m/docs/gone.txt"; }
         [[ $7 != *l* ]] || rmdir "$W/m"/loop{1,2,3}
         umnt
         [ "$fs" = ntfs ] || fsck.exfat -n "$raw" >/dev/null ;;
    esac
    [[ $7 != *z* ]] || py nodates "$raw"
    [[ $7 != *l* ]] || py loops "$raw" $ino
    [[ $7 != *F* ]] || mkfs_ "$fs" "$raw" $s
    if [[ $7 = *w* ]]; then
      rm -rf "$W/new"; mkdir "$W/new"
      for i in 0 1 2; do ln=$(printf "written after the format $i %.0s" {1..5}); : > "$W/new/${ln% }.txt"; done
      mmd -i "$raw" ::/new; mcopy -Q -i "$raw" "$W/new"/* ::/new/; mcopy -Q -i "$raw" "$W/new"/* ::/
    fi
  fi
  dd if="$raw" of="$W/$img.raw" bs=1M seek="$4" conv=notrunc,sparse status=none
  printf '# partition\t%s\t%s\t%s\t%s\t%s\n' "$n" "$fs" $(($4 << 20)) $(($5 << 20)) "${8:-}" >> "$W/$img.head"
  find "$src" -mindepth 1 -printf "$n\t%y\t%P\t%s\n" | LC_ALL=C sort -t$'\t' -k3,3 |
    awk -F'\t' -v OFS='\t' '$2 == "d" { $4 = 0 } { print $0, $3 == "docs/gone.txt" }' >> "$W/$img.items"
}

py samples "$OUT/src/samples"

# 1. MBR: NTFS, FAT32, FAT16 primaries, a logical exFAT; as dynamic, fixed and out-of-order VHDX.
disk mbr-dynamic 60 <<T
label: dos
2048 16384 7
18432 69632 c
88064 16384 6
104448 18432 5
106496 16384 7
T
part mbr-dynamic 1 ntfs 1 8 2622674 r
part mbr-dynamic 2 fat32 9 34 3146505 ru
part mbr-dynamic 3 fat16 43 8 327779 zu
printf '# partition\t4\textended\t%s\t%s\tholds partition 5\n' $((51 << 20)) $((9 << 20)) >> "$W/mbr-dynamic.head"
part mbr-dynamic 5 exfat 52 8 333333 gnz logical
vhdx mbr-dynamic
# fixed: all blocks present (qemu-img's default would mark the zero ones ZERO)
qemu-img convert -f raw -O vhdx -o subformat=fixed,block_state_zero=off "$W/mbr-dynamic.raw" "$OUT/mbr-fixed.vhdx"
# outoforder: the non-zero blocks written last first, so they lie in the file in reverse
# order; unwritten blocks are NOT_PRESENT here (ZERO in the converted dynamic images).
qemu-img create -q -f vhdx -o block_size=1M,block_state_zero=off "$OUT/outoforder.vhdx" 60M
truncate -s 1M "$W/zero"
for ((i = 59; i >= 0; i--)); do
  dd if="$W/mbr-dynamic.raw" of="$W/c" bs=1M skip=$i count=1 status=none
  cmp -s "$W/c" "$W/zero" || qemu-io -f vhdx -c "write -q -s $W/c ${i}M 1M" "$OUT/outoforder.vhdx"
done
for i in mbr-fixed outoforder; do
  qemu-img convert -O raw "$OUT/$i.vhdx" "$W/check.raw"; cmp "$W/check.raw" "$W/mbr-dynamic.raw"
  ln -s mbr-dynamic "$OUT/src/$i"; sed "1s/.*/# image $i.vhdx/" "$OUT/mbr-dynamic.manifest" > "$OUT/$i.manifest"
done

# 2. GPT: NTFS, exFAT, FAT32, all "Microsoft basic data".
BD=EBD0A0A2-B9E5-4433-87C0-68B6B72699C7
disk gpt 52 <<T
label: gpt
2048 16384 $BD
18432 16384 $BD
34816 69632 $BD
T
part gpt 1 ntfs 1 8 400000 l
part gpt 2 exfat 9 8 400001 -
part gpt 3 fat32 17 34 400002 c

# 3. Lost: a FAT32 volume whose table entry is removed; the FAT16 after it stays (its sector count
# in the 16-bit field); past its end, two sectors 1 MiB apart that carry only a boot signature,
# then an exFAT volume never in the table.
disk lost 53 <<T
label: dos
2048 69632 c
71680 16384 6
T
part lost 1 fat32 1 34 350000 e 'lost: not in the table'
part lost 2 fat16 35 8 350001 E
part lost 3 exfat 45 8 350002 - 'lost: after two sectors with only a boot signature'
sfdisk -q --no-reread --no-tell-kernel --delete "$W/lost.raw" 1
for i in 43 44; do printf '\x55\xaa' | dd of="$W/lost.raw" bs=1 seek=$((i * 1048576 + 510)) conv=notrunc status=none; done

# 4. Formatted: 4 primaries, each filled, then quick-formatted with the same file system; the NTFS
# volume starts less than 32 MiB before the disk's end, FAT32's docs lie past its first 32 MiB;
# photo.png in the exFAT, FAT32 and FAT16 roots is left to be carved (on FAT32 past its first 32 MiB;
# the FAT16 volume is smaller than 32 MiB).
# The disk ends with the NTFS volume, whose last cluster holds MP3 frames cut off by that end.
disk formatted 59 <<T
label: dos
2048 16384 7
18432 69632 c
88064 16384 6
104448 16384 7
T
for p in "1 exfat 1 8 320000 sFpz" "2 fat32 9 34 33600000 sFzwp" "3 fat16 43 8 320000 sFzwp" "4 ntfs 51 8 320000 sF"; do
  set -- $p; part formatted "$1" "$2" "$3" "$4" "$5" "$6" 'formatted: items were there before'
done
dd if="$OUT/src/samples/sample.mp3" of="$W/formatted.raw" bs=4K count=1 seek=$((59 * 256 - 1)) conv=notrunc status=none

# 5. NTFS remains on FAT32: an NTFS volume filled, then FAT32 made over it.
disk ntfsonfat 36 <<T
label: dos
2048 69632 c
T
part ntfsonfat 1 fat32 1 34 320000 sX 'items were on the NTFS volume under this FAT32'

for i in gpt lost formatted ntfsonfat; do vhdx "$i"; done

# 6. Not a VHDX: random bytes.
head -c 65536 /dev/urandom > "$OUT/notvhdx.vhdx"
echo "# image notvhdx.vhdx" > "$OUT/notvhdx.manifest"
echo "images in $OUT"
