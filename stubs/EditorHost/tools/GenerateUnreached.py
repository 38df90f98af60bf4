# Writes src/Generated.cs of the editor stand-in: for every member of 020's host interfaces that the
# hand-written classes do not implement, either a plain value pair (GetX/SetX kept as a named value
# of its object) or a member that throws NotSupportedException. Run after 020's interfaces change:
#   rm src/Generated.cs
#   dotnet build EditorHost.csproj -p:OutDir=/tmp/host/bin/ 2>&1 | grep CS0535 > /tmp/errs.txt
#   python3 tools/GenerateUnreached.py /tmp/errs.txt
import os, re, sys
HERE = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..')
src = open(os.path.join(HERE, '..', '..', '020_SonyVegas', 'src', 'HostInterfaces.cs')).read()
# parse interfaces
ifaces = {}
for m in re.finditer(r'public interface (\w+)\s*\{(.*?)\n    \}', src, re.S):
    name, body = m.group(1), m.group(2)
    members = []
    for line in body.split('\n'):
        line = line.strip()
        if not line or line.startswith('//') or line.startswith('['): continue
        members.append(line)
    ifaces[name] = members
cfg = {
 'IVegasCOM': ('VegasCOM', 0), 'IProjectCOM': ('ProjectCOM', 0), 'ITrackCOM': ('TrackCOM', 1),
 'IEventCOM': ('EventCOM', 2), 'ITakeCOM': ('TakeCOM', None), 'IMediaCOM': ('MediaCOM', 1),
 'IBusTrackCOM': ('BusTrackCOM', 1), 'IRendererCOM': ('RendererCOM', None),
 'IRenderTemplateCOM': ('RenderTemplateCOM', None), 'IEffectCOM': ('EffectCOM', None),
}
missing = {}
for line in open(sys.argv[1]):
    m = re.search(r"'(?:EditorHost\.)?(\w+)' does not implement interface member '(?:Sony\.Vegas\.)?(\w+)\.(\w+)", line)
    if m: missing.setdefault(m.group(1), set()).add(m.group(3))
if not missing:
    sys.exit('no CS0535 errors in ' + sys.argv[1] + ': Generated.cs left as it is')
def parse_params(p):
    out = []
    depth = 0; cur = ''
    for ch in p:
        if ch == ',' and depth == 0: out.append(cur.strip()); cur=''; continue
        cur += ch
    if cur.strip(): out.append(cur.strip())
    res = []
    for x in out:
        parts = x.split()
        mod = parts[0] if parts[0] in ('out','ref') else ''
        if mod: parts = parts[1:]
        res.append((mod, ' '.join(parts[:-1]), parts[-1]))
    return res
out = ['// Stands in for the rest of the native editor\'s host interfaces (generated from 020\'s declarations by',
       '// tools/GenerateUnreached.py): plain value pairs (GetX/SetX) kept as named values of their object,',
       '// and the members no job reaches, which throw NotSupportedException.',
       'using System;', 'using System.Runtime.InteropServices.ComTypes;', 'using System.Text;', 'using Sony.Vegas;', '',
       'namespace EditorHost', '{']
for iface, (cls, nids) in cfg.items():
    miss = missing.get(cls, set())
    if not miss: continue
    names = set()
    for mem in ifaces[iface]:
        mm = re.match(r'(\S+) (\w+)\((.*)\);', mem)
        if mm: names.add(mm.group(2))
        else:
            pm = re.match(r'(\S+) (\w+) \{', mem)
            if pm: names.add('Set'+pm.group(2)); names.add('Get'+pm.group(2))
    out.append('    public partial class %s' % cls)
    out.append('    {')
    for mem in ifaces[iface]:
        mm = re.match(r'(\S+) (\w+)\((.*)\);', mem)
        if mm:
            ret, name, params = mm.groups()
            if name not in miss: continue
            ps = parse_params(params)
            sig = '        public %s %s(%s)' % (ret, name, ', '.join(((m_+' ') if m_ else '')+t+' '+n for m_,t,n in ps))
            body = None
            if nids is not None and len(ps) >= nids:
                ids = [n for _,_,n in ps[:nids]]
                rest = ps[nids:]
                if name.startswith('Get') and ret == 'void' and len(rest) >= 1 and rest[-1][0]=='out' and all(m_=='' for m_,_,_ in rest[:-1]):
                    key = name[3:]
                    extras = [n for _,_,n in rest[:-1]]
                    keyexpr = 'Props.Key(%s)' % ', '.join(['"%s"' % key] + extras)
                    body = '{ %s = PropsOf(%s).Get<%s>(%s); }' % (rest[-1][2], ', '.join(ids), rest[-1][1], keyexpr)
                elif name.startswith('Set') and ('Get'+name[3:]) in names and len(rest) >= 1 and all(m_=='' for m_,_,_ in rest) and ret in ('void','int'):
                    key = name[3:]
                    extras = [n for _,_,n in rest[:-1]]
                    keyexpr = 'Props.Key(%s)' % ', '.join(['"%s"' % key] + extras)
                    body = '{ PropsOf(%s).Set(%s, %s);%s }' % (', '.join(ids), keyexpr, rest[-1][2], ' return 0;' if ret=='int' else '')
            if body is None:
                body = '{ throw new NotSupportedException("%s.%s"); }' % (iface, name)
            out.append(sig + ' ' + body)
        else:
            pm = re.match(r'(\S+) (\w+) \{ (get;)? ?(set;)? ?\}', mem)
            if not pm: print('??', mem, file=sys.stderr); continue
            t, name, g, s = pm.groups()
            if name not in miss: continue
            parts = []
            if nids == 0:
                if g: parts.append('get { return PropsOf().Get<%s>("%s"); }' % (t, name))
                if s: parts.append('set { PropsOf().Set("%s", value); }' % name)
            else:
                if g: parts.append('get { throw new NotSupportedException("%s.%s"); }' % (iface, name))
                if s: parts.append('set { throw new NotSupportedException("%s.%s"); }' % (iface, name))
            out.append('        public %s %s { %s }' % (t, name, ' '.join(parts)))
    out.append('    }')
    out.append('')
out.append('}')
open(os.path.join(HERE, 'src', 'Generated.cs'),'w').write('\n'.join(out)+'\n')
print('done', {k: len(v) for k,v in missing.items()})
