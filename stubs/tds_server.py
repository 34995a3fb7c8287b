"""STAND-IN for Microsoft SQL Server, for the tests of QConnectionDB (SQL Server is served by no registry here).

A small TDS 7.4 server on 127.0.0.1: it answers the pre-login (no encryption) and the login of the SqlClient
that Mono provides, runs SQL batches and parameterised RPC calls (sp_executesql, as a SqlDataAdapter sends them)
on SQLite, one database file per catalog, and sends back result sets, row counts and errors.
Data types: int, bigint, float, nvarchar, varchar and NULL.

    python3 tds_server.py FOLDER PORTFILE USER PASSWORD

It listens on a free port, writes it to PORTFILE and keeps the databases in FOLDER.
"""
import os
import socketserver
import sqlite3
import struct
import sys

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20


def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(data) // 2]) + data


def us_varchar(text):
    data = text.encode("utf-16-le")
    return struct.pack("<H", len(data) // 2) + data


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(kind, status, cur_cmd=0, count=0):
    return bytes([kind]) + struct.pack("<HHQ", status, cur_cmd, count)


def error(number, severity, message):
    body = struct.pack("<iBB", number, 1, severity) + us_varchar(message) + b_varchar("tds_server") + b_varchar("") + struct.pack("<i", 1)
    return token(0xAA, body)


class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def b_varchar(self):
        return self.take(self.unpack("<B") * 2).decode("utf-16-le")

    def value(self):
        """One parameter: its TYPE_INFO, then its value."""
        kind = self.unpack("<B")
        if kind in (0x26, 0x6D):  # INTN, FLTN
            self.unpack("<B")
            size = self.unpack("<B")
            if size == 0:
                return None
            raw = self.take(size)
            if kind == 0x6D:
                return struct.unpack("<d" if size == 8 else "<f", raw)[0]
            return int.from_bytes(raw, "little", signed=True)
        if kind in (0x38, 0x7F):  # INT4, INT8
            return int.from_bytes(self.take(4 if kind == 0x38 else 8), "little", signed=True)
        if kind in (0xE7, 0xA7):  # NVARCHAR, VARCHAR
            max_len = self.unpack("<H")
            self.take(5)
            encoding = "utf-16-le" if kind == 0xE7 else "cp1252"
            if max_len == 0xFFFF:  # (max): partly length-prefixed chunks
                total = self.unpack("<Q")
                if total == 0xFFFFFFFFFFFFFFFF:
                    return None
                parts = []
                while True:
                    size = self.unpack("<I")
                    if size == 0:
                        break
                    parts.append(self.take(size))
                return b"".join(parts).decode(encoding)
            size = self.unpack("<H")
            return None if size == 0xFFFF else self.take(size).decode(encoding)
        raise ValueError("data type 0x%02X is not supported by the stand-in" % kind)


def column_type(values):
    """TYPE_INFO for a result column, from its values."""
    sample = next((v for v in values if v is not None), "")
    if isinstance(sample, int):
        size = 4 if all(v is None or -2**31 <= v < 2**31 for v in values) else 8
        return bytes([0x26, size]), lambda v: bytes([size]) + v.to_bytes(size, "little", signed=True)
    if isinstance(sample, float):
        return bytes([0x6D, 8]), lambda v: bytes([8]) + struct.pack("<d", v)
    return bytes([0xE7]) + struct.pack("<H", 8000) + COLLATION, lambda v: (lambda d: struct.pack("<H", len(d)) + d)(str(v).encode("utf-16-le"))


def null_value(type_info):
    return b"\x00" if type_info[0] in (0x26, 0x6D) else b"\xff\xff"


class Handler(socketserver.BaseRequestHandler):
    def setup(self):
        self.db = None
        self.packet_size = 4096

    def finish(self):
        if self.db is not None:
            self.db.close()

    def receive(self):
        """A whole message: its packet type and its data."""
        kind, data = None, b""
        while True:
            header = self.recv_exact(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
            data += self.recv_exact(length - 8) or b""
            if status & 0x01:
                return kind, data

    def recv_exact(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, data, kind=0x04):
        room = self.packet_size - 8
        chunks = [data[i:i + room] for i in range(0, len(data), room)] or [b""]
        for number, chunk in enumerate(chunks, 1):
            last = number == len(chunks)
            self.request.sendall(struct.pack(">BBHHBB", kind, 1 if last else 0, len(chunk) + 8, 0, number % 256, 0) + chunk)

    def handle(self):
        while True:
            kind, data = self.receive()
            if kind is None:
                return
            if kind == 0x12:
                self.prelogin()
            elif kind == 0x10:
                if not self.login(data):
                    return
            elif kind == 0x01:
                self.send(self.run(self.skip_headers(data).decode("utf-16-le"), {}, 0xFD))
            elif kind == 0x03:
                self.rpc(data)
            elif kind == 0x06:
                self.send(done(0xFD, DONE_ATTN))

    def prelogin(self):
        options = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
        offset = len(options) * 5 + 1
        head, body = b"", b""
        for option, value in options:
            head += struct.pack(">BHH", option, offset + len(body), len(value))
            body += value
        self.send(head + b"\xff" + body)

    def login(self, data):
        def field(at):
            offset, length = struct.unpack("<HH", data[at:at + 4])
            return data[offset:offset + length * 2]
        self.packet_size = max(512, min(32767, struct.unpack("<I", data[8:12])[0] or 4096))
        user = field(40).decode("utf-16-le")
        password = bytes((((b ^ 0xA5) << 4) & 0xF0) | ((b ^ 0xA5) >> 4) for b in field(44)).decode("utf-16-le")
        database = field(68).decode("utf-16-le") or "master"
        if (user, password) != (USER, PASSWORD):
            self.send(error(18456, 14, "Login failed for user '%s'." % user) + done(0xFD, DONE_ERROR))
            return False
        self.db = sqlite3.connect(os.path.join(FOLDER, os.path.basename(database) + ".sqlite"), isolation_level=None)
        env = lambda kind, new: token(0xE3, bytes([kind]) + new + b"\x00")
        ack = token(0xAD, bytes([1]) + bytes([0x74, 0, 0, 4]) + b_varchar("tds_server") + bytes([15, 0, 0x07, 0xD0]))
        self.send(env(1, b_varchar(database)) + env(7, bytes([5]) + COLLATION) + env(4, b_varchar(str(self.packet_size))) + ack + done(0xFD, 0))
        return True

    @staticmethod
    def skip_headers(data):
        return data[struct.unpack("<I", data[:4])[0]:]

    def rpc(self, data):
        reader = Reader(self.skip_headers(data))
        name_length = reader.unpack("<H")
        procedure = reader.unpack("<H") if name_length == 0xFFFF else reader.take(name_length * 2).decode("utf-16-le")
        reader.unpack("<H")
        params = []
        try:
            while reader.pos < len(reader.data):
                name = reader.b_varchar()
                reader.unpack("<B")
                params.append((name, reader.value()))
        except ValueError as ex:
            self.send(error(50000, 16, str(ex)) + done(0xFE, DONE_ERROR))
            return
        if procedure not in (10, "sp_executesql") or not params:
            self.send(error(2812, 16, "Could not find stored procedure '%s'." % procedure) + done(0xFE, DONE_ERROR))
            return
        values = {name.lstrip("@"): value for name, value in params[2:]}
        self.send(self.run(params[0][1], values, 0xFF) + token_return_status() + done(0xFE, 0))

    def run(self, sql, values, done_kind):
        """Runs one statement on SQLite: its result set and count, or the error."""
        try:
            cursor = self.db.execute(sql, values)
            rows = cursor.fetchall()
        except (sqlite3.Error, ValueError) as ex:
            return error(50000, 16, str(ex)) + done(done_kind, DONE_ERROR)
        if cursor.description is None:
            return done(done_kind, DONE_COUNT, 0xC5, max(cursor.rowcount, 0))
        columns = [column_type([row[i] for row in rows]) for i in range(len(cursor.description))]
        out = bytes([0x81]) + struct.pack("<H", len(columns))
        for (type_info, _), description in zip(columns, cursor.description):
            out += struct.pack("<IH", 0, 0x0009) + type_info + b_varchar(description[0])
        for row in rows:
            out += b"\xd1" + b"".join(null_value(t) if v is None else write(v) for v, (t, write) in zip(row, columns))
        return out + done(done_kind, DONE_COUNT, 0xC1, len(rows))


def token_return_status():
    return b"\x79" + struct.pack("<i", 0)


if __name__ == "__main__":
    FOLDER, port_file, USER, PASSWORD = sys.argv[1:5]
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    server = socketserver.ThreadingTCPServer(("127.0.0.1", 0), Handler)
    with open(port_file, "w") as f:
        f.write(str(server.server_address[1]))
    server.serve_forever()
